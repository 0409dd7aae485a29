/*
 * Holds global game state in static fields, such as the player name, skin choices, cosmetics,
 * collectible counts and debug and platform switches, and runs per-frame upkeep as a Godot node.
 * Each physics tick advances a seconds/minutes/hours play clock, reacts to the mouse-visible and
 * fullscreen actions, and fades the debug label. PrintDebug writes colored lines into that label
 * and restarts the fade timer that the physics tick counts down. Pause keeps the scene tree pause,
 * the audio pause and the player-control flag in step, and _Ready expects an AudioManager node at
 * /root/AudioManager.
 */
using Godot;
using System;
using System.Linq;
using System.Runtime.InteropServices;

public partial class GameManager : Node
{
	private AudioManager Audio;
	private float ms;
	private static float DebugTimer;
	public static int col = 0;
	public static string username = "Kitten" + GD.RandRange(0, 999).ToString();
	public static bool offline = true;
	public static bool hascontrol = true;
	public static byte warppos = 0;
	public static byte currSkin = 0;
	public static bool usecustomskin = false;
	public static Texture2D customskin = null;
	public static string customskinpath = string.Empty;
	public static string[] skinsArray =
	[
		"uid://d2436shx3d3mc",
		"uid://b6lsanqpwebcc",
		"uid://breck55v02hs3",
		"uid://vrlq8rcc4ue7",
		"uid://5n62d452piqx",
		"uid://bfmxw5vhbv7a3",
		"uid://b6uirsbdu0i2",
		"uid://bflo1stm0h1bu",
		"uid://db7fr4cscrorr",
		"uid://cvjxwquhaewo4",
		"uid://4rr0lxwtweur",
		"uid://n5ewdav126ho",
		"uid://mf4tuueniyrx",
		"uid://cjcuve6ig1o3"
	];
	public static readonly string[] FakeLvls =
	[
		"uid://bs4bk6ammyidg",
		"uid://fwp7ta3e1chp",
		"uid://b7o0j2tp7uncb",
		"uid://s6ox8n6lqu16",
		"uid://c0c3m8flsgudj"
	];
	public static byte[] CosmeticIds = new byte[3];
	public static ushort emerodcount = 0;
	public static bool debug = true;
	public static bool mobile = false;
	public static RichTextLabel DebugOut;
	public static DateTime curTime = DateTime.Now;
	public static DateTime compileTime = new DateTime(638957328000000000L);
	public static bool VRmode = false;
	/// <summary>
	/// Play clock as seconds, minutes, hours at indexes 0, 1 and 2, filled by _PhysicsProcess and
	/// read by TimeFormat.
	/// </summary>
	public static byte[] time = new byte[3];
	public static bool LoadCustomContent = true;
	
	public enum OutputType
	{
		Standard,
		Error,
		Success
	}
	
	public static string lastscene;
	public static float MouseSensitivity = 0.2f;

	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		Flags.array[(int)Flags.Saves.GPT] = false;
	}

	public void HurtPlayer()
	{
		Audio.Play((int)AudioManager.Ids.BlankPlaceholder);
	}

	public override void _EnterTree()
	{
		if (OS.GetName() == "Android")
			mobile = true;
	}

	public override void _PhysicsProcess(double delta)
	{
		// Once a whole second has built up, the clock moves forward one second and ms goes back to
		// zero, so any fraction over one second is dropped. At 59 s and 59 min, both roll back to
		// 0 and the hour goes up by one.
		if (ms >= 1)
		{
			if (time[0] < 59)
			{
				time[0]++;
				ms = 0;
			}
			else if (time[1] < 59)
			{
				time[1]++;
				time[0] = 0;
				ms = 0;
			}
			else
			{
				time[2]++;
				time[1] = 0;
				time[0] = 0;
				ms = 0;
			}
		}
		else ms += (float)delta;
		ShowMouseCursor();

		if (Input.IsActionJustReleased("fullscreen"))
			Fullscreen();

		if (debug)
		{
			if (GodotObject.IsInstanceValid(DebugOut))
			{
				if (DebugTimer > 0)
					DebugTimer -= (float)delta;

				// After the five-second hold that PrintDebug sets, alpha falls by delta/2 per
				// tick, so a fully visible label fades out in about two seconds.
				if (DebugTimer <= 0 && DebugOut.Modulate.A > 0)
				{
					DebugOut.Modulate -= new Color(0, 0, 0, (float)delta / 2);
				}
			}
		}
	}

	public void ShowMouseCursor()
	{
		if (Input.IsActionJustPressed("mouse_visible"))
			Input.MouseMode = Input.MouseModeEnum.Visible;
	}

	void Fullscreen()
	{
		if (DisplayServer.WindowGetMode() != DisplayServer.WindowMode.Fullscreen)
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.Fullscreen);
		}
		else
		{
			DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
		}
	}

	/// <summary>
	/// Each call flips the state, so two calls in a row leave the game running again with control
	/// restored.
	/// </summary>
	public void Pause()
	{
		if (GetTree().Paused)
		{
			Audio.unpause();
			GetTree().Paused = false;
			hascontrol = true;
		}
		else
		{
			Audio.pause();
			GetTree().Paused = true;
			hascontrol = false;
		}
	}

	public override void _Notification(int what)
	{
		// On Android's back request, this acts as a press of the pause action.
		if (what == NotificationWMGoBackRequest)
		{
			Input.ActionPress("pause");
		}
	}

	/// <summary>
	/// Pads each part to two digits, so {5, 12, 1} becomes "01:12:05". Hours of 100 or more print
	/// with three digits.
	/// </summary>
	public static string TimeFormat(byte[] time)
	{
		string seconds;
		if (time[0] < 10)
		{
			seconds = "0" + time[0].ToString();
		}
		else seconds = time[0].ToString();
		
		string minutes;
		if (time[1] < 10)
		{
			minutes = "0" + time[1].ToString();
		}
		else minutes = time[1].ToString();
		
		string hours;
		if (time[2] < 10)
		{
			hours = "0" + time[2].ToString();
		}
		else hours = time[2].ToString();
			
		return hours + ":" + minutes + ":" + seconds;
	}
	
	public void AddCol()
	{
		col += 1;
		// Besides this session's count, it adds one to the tracked total kept in Flags.
		Flags.SetValue(Flags.TrackedValue.ColsCollected, Flags.GetValue(Flags.TrackedValue.ColsCollected)+1);
	}

	public static void PrintDebug(string TextOut, OutputType type = OutputType.Standard)
	{
		if (Engine.IsEditorHint())
		{
			GD.Print(TextOut);
			return;
		}
		if (GodotObject.IsInstanceValid(DebugOut) && debug)
		{
			DebugOut.Modulate = new Color(1, 1, 1, 1);
			DebugTimer = 5;
			// The lines are counted before this one is added.
			bool full = DebugOut.GetLineCount() >= 5;
			if (type == OutputType.Standard)
				DebugOut.Text += string.Join(DebugOut.Text, ["\n" + TextOut]);
			else if (type == OutputType.Error)
				DebugOut.Text += string.Join(DebugOut.Text, ["\n[color=red]" + TextOut + "[/color]"]);
			else if (type == OutputType.Success)
				DebugOut.Text += string.Join(DebugOut.Text, ["\n[color=green]" + TextOut + "[/color]"]);
			// When the label was already full, it splits the text on newline characters, drops
			// empty pieces and the oldest line, then joins the rest with the platform newline.
			if (full)
			{
				string[] BufferOutput = DebugOut.Text.Split(System.Environment.NewLine.ToCharArray(),
					StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
				DebugOut.Text = string.Join(System.Environment.NewLine, BufferOutput);
			}
		}
	}
	
	public static DateTime ConvertToEasternTime(DateTime value)
	{
		// Get the TimeZoneInfo for Eastern Time
		TimeZoneInfo easternZone = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
			? TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")
			: TimeZoneInfo.FindSystemTimeZoneById("America/New_York");

		// Convert the input DateTime to Eastern Time
		DateTime easternTime = TimeZoneInfo.ConvertTimeFromUtc(value, easternZone);
    
		return easternTime;
	}
}
