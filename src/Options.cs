/*
 * Runs the options menu. _Ready copies the current values from GameManager, AudioManager, Flags
 * and this class's static fields into the controls. The signal handlers write changes back, save
 * them through Flags.SaveData or Flags.SaveSettings, and some also tell KaiMultiplayer. The level
 * and custom skin pickers hide GridContainer and fill a VBoxContainer with generated buttons; Back
 * or a selection frees those buttons and shows the grid again. Picking a custom skin uploads the
 * PNG with a hand-built multipart body, and HttpCallback later stores the server path taken from
 * the response headers. SFX is not called by _Ready and has to be called separately to wire up the
 * menu sounds.
 */
using Godot;
using System.Collections.Generic;
using System;
using System.Text;

public partial class Options : Control
{
	// SAVE IN CHAT PREFERENCE
	public static bool ReleaseInputOnEnter = true;
	/// <summary>
	/// These are static, so the preferences live outside any one menu instance and _Ready reads
	/// them back each time the menu is built.
	/// </summary>
	public static bool LowGraphics = false;
	[Export] private LineEdit usernameEdit;
	private GameManager GameManager;

	[Export] private CheckButton DCG;
	[Export] private Label DCGDesc;

	XRInterface xrInterface;

	/// <summary>
	/// Holds one upload request at a time; CustomSkinSelected frees the previous one before making
	/// a new one.
	/// </summary>
	HttpRequest request;

	private HSlider MSens;
	private HSlider MusicVol;
	private HSlider SFXVol;

	private AudioManager AM;

	public override void _Ready()
	{
		AM = GetNode<AudioManager>("/root/AudioManager");

		// SetPressedNoSignal keeps _on_dcg_toggled from firing here, which would otherwise change
		// KaiMultiplayer.internalserver and call Flags.SaveData during setup.
		DCG.SetPressedNoSignal(Flags.array[(int)Flags.Saves.GPT]);

		// The exported value is replaced here by the node found at this path.
		usernameEdit = GetNode<LineEdit>("GridContainer/UsernameEdit");
		GameManager = GetNode<GameManager>("/root/GameManager");
		usernameEdit.Text = GameManager.username;

		GetNode<OptionButton>("GridContainer/SkinSelector").Selected = GameManager.currSkin;
		
		if(GameManager.debug)
		{
			GetNode<Control>("GridContainer/levelselect").Visible = true;
		}

		GetNode<CheckBox>("GridContainer/LoadUserContent").ButtonPressed = GameManager.LoadCustomContent;

		MSens = GetNode<HSlider>("GridContainer/MSensitivity");
		MusicVol = GetNode<HSlider>("GridContainer/MVolume");
		SFXVol = GetNode<HSlider>("GridContainer/SFXVolume");

		MSens.Value = GameManager.MouseSensitivity;
		MusicVol.Value = AudioManager.MusicVolume;
		SFXVol.Value = AudioManager.SfxVolume;

		GetNode<CheckBox>("GridContainer/ReleaseChat").ButtonPressed = ReleaseInputOnEnter;
		GetNode<CheckBox>("GridContainer/FastGraphics").ButtonPressed = LowGraphics;
	}

	/// <summary>
	/// Each call adds another subscription, so calling it twice plays every sound twice. Direct
	/// Control children get a hover sound, and buttons among them also get a press sound; buttons
	/// inside GridContainer are wired separately.
	/// </summary>
	public void SFX()
	{
		foreach(Node n in GetChildren())
		{
			if(n is Control tf)
			{
				tf.MouseEntered += SFXHover1;
				if(tf is BaseButton tb)
				{
					tb.Pressed += SFXPress;
				}
			}
		}
		foreach(Node n in GetNode<Control>("GridContainer").GetChildren())
		{
			if(n is BaseButton b)
			{
				b.MouseEntered += SFXHover2;
				b.Pressed += SFXPress;
			}
		}
	}

	/// <summary>
	/// The name is saved before it is sent, so the stored and the sent name match.
	/// </summary>
	private void _on_username_edit_text_submitted(string NewName)
	{
		GameManager.username = NewName;
		GD.Print(GameManager.username);
		Flags.SaveData();

		KaiMultiplayer.SendName(null, EventArgs.Empty);
	}

	/// <summary>
	/// Choosing a built-in skin turns off any custom skin. The index is stored as a byte and the
	/// "menucats" group is told to redraw.
	/// </summary>
	private void _on_item_selected(int index)
	{
		GameManager.usecustomskin = false;
		GameManager.currSkin = (byte)index;
		Flags.SaveData();

		KaiMultiplayer.SendConInfo(null, EventArgs.Empty);
		GetTree().CallGroup("menucats", "UpdateSkin");
	}
	/// <summary>
	/// The settings are saved whether or not the drag changed the value.
	/// </summary>
	private void _on_m_sensitivity_drag_ended(bool valuechanged)
	{
		if(valuechanged)
		{
			GameManager.MouseSensitivity = (float)MSens.Value;
		}
		Flags.SaveSettings();
	}
	private void _on_m_volume_drag_ended(bool valuechanged)
	{
		if(valuechanged)
		{
			AudioManager.MusicVolume = (float)MusicVol.Value;
		}
		Flags.SaveSettings();
	}
	private void _on_sfx_volume_drag_ended(bool valuechanged)
	{
		if(valuechanged)
		{
			AudioManager.SfxVolume = (float)SFXVol.Value;
		}
		Flags.SaveSettings();
	}

	private void _on_level_select_pressed()
	{
		 // Hide button grid
        GetNode<Control>("GridContainer").Visible = false;

        // Get all files in res://Scenes/Levels
        string[] files = ResourceLoader.ListDirectory("res://Scenes/Levels");

        GetNode<Control>("LevelSelectRect").Visible = true;
        Control VC = GetNode<Control>("LevelSelectRect/ScrollContainer/VBoxContainer");
		Godot.Button btn = new Godot.Button();
		btn.Text = "Back";
		btn.MouseDefaultCursorShape = CursorShape.PointingHand;
		btn.Pressed += () => { 
			GetNode<Control>("GridContainer").Visible = true;
			AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
			GetNode<Control>("LevelSelectRect").Visible = false;
			foreach(Node n in VC.GetChildren())
			{
				n.QueueFree();
			}
		};
		VC.AddChild(btn);
		// If the client is connected, GameManager.offline is cleared before any level can be
		// chosen from the list.
		if(KaiMultiplayer.client.IsConnected)
		{
			GameManager.offline = false;
		}

		Load Loading = GetNode<Load>("/root/Load");
        // Iterate through files and create buttons
        foreach (string file in files)
        {
            if(file.ToLower().EndsWith(".tscn"))
			{
				btn = new Godot.Button();
				btn.Text = file;
				btn.MouseDefaultCursorShape = CursorShape.PointingHand;
				string file_scoped = file;
				// Each button loads its own captured file name from the levels folder through the
				// Load node.
				btn.Pressed += () => { Loading.LoadScene("res://Scenes/Levels/" + file_scoped, true);  AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1); };
				btn.MouseEntered += SFXHover2;
				VC.AddChild(btn);
			}
        }

		
	}
	/// <summary>
	/// Leaves the menu by replacing the whole current scene with the one at this uid.
	/// </summary>
	private void _on_back()
	{
		GetTree().ChangeSceneToFile("uid://y3xkp7nyselc");
	}

	private void _on_server_edit_text_submitted(string NewServer)
	{
		// The address is set first, so both the direct Connect and the reconnect after Disconnect
		// use the new address.
		KaiMultiplayer.address = NewServer;
		// Disconnect raises Disconnected, and OnDisconnect connects again, now to this address.
		if(KaiMultiplayer.client.IsNotConnected){KaiMultiplayer.Connect();}else{KaiMultiplayer.client.Disconnect();}
	}

	private void _on_use_custom_skin_pressed()
	{
		GetNode<Control>("GridContainer").Visible = false;

		// On desktop, lists the PNG files in the user skins folder. On mobile, opens FileDialog
		// instead. If the folder cannot be opened, the grid comes back and nothing else happens.
		if(!GameManager.mobile)
		{
        	using var dir = DirAccess.Open(ProjectSettings.GlobalizePath("res://GameData/UserContent/Skins"));

			if (dir == null)
			{
				GetNode<Control>("GridContainer").Visible = true;
				return;
			}

			dir.ListDirBegin();
			string file = dir.GetNext();

        GetNode<Control>("CustomSkinRect").Visible = true;
        Control VC = GetNode<Control>("CustomSkinRect/ScrollContainer/VBoxContainer");
		Godot.Button btn = new Godot.Button();
		btn.Text = "Back";
		btn.MouseDefaultCursorShape = CursorShape.PointingHand;
		btn.Pressed += () => { 
			AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
			GetNode<Control>("GridContainer").Visible = true;
			GetNode<Control>("CustomSkinRect").Visible = false;
			foreach(Node n in VC.GetChildren())
			{
				n.QueueFree();
			}
		};
		btn.MouseEntered += SFXHover2;

		VC.AddChild(btn);

        // Iterate through files and create buttons
        while (file.Length > 0)
        {
            // Only names ending in .png, in any letter case, become buttons; the loop runs until
            // GetNext gives no further name.
            if(file.ToLower().EndsWith(".png"))
			{
				btn = new Godot.Button();
				btn.Text = file;
				btn.MouseDefaultCursorShape = CursorShape.PointingHand;
				string file_scoped = file;
				btn.Pressed += () => { CustomSkinSelected(file_scoped); AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1); };
				btn.MouseEntered += SFXHover1;
				VC.AddChild(btn);
			}
			file = dir.GetNext();
        }
		dir.ListDirEnd();
		}
		else
		{
			GetNode<FileDialog>("FileDialog").Visible = true;
		}
	}

	/// <summary>
	/// On a 200 reply, finds any header containing "param" and takes a path piece from it. For
	/// example, "param: x: /a/b/name" is split at ':' into three parts; part [2], " /a/b/name", is
	/// split at '/' into [" ", "a", "b", "name"], and [3], "name", becomes customskinpath. That
	/// path is then sent to the other players and saved. Any other status logs the body as an
	/// error.
	/// </summary>
	private void HttpCallback(long result, long responseCode, string[] headers, byte[] body)
	{
		if(responseCode == 200)
		{
			string jsonString = Encoding.ASCII.GetString(body);
			foreach(string s in headers)
			{
				if(s.Contains("param"))
				{
					string[] parsingstring = s.Trim().Split(':');
					string[] secondstring = parsingstring[2].Split('/');
					GameManager.customskinpath = secondstring[3];
					KaiMultiplayer.SendCustomSkin();
					Flags.SaveData();
					GD.Print(GameManager.customskinpath);
				}
			}
		}
		else
		{
			string response = System.Text.Encoding.UTF8.GetString(body);
			GameManager.PrintDebug("BAD RESPONSE: " + response, GameManager.OutputType.Error);
		}
		
	}
	/// <summary>
	/// Flow: start a fresh request, read the file, build the multipart body, upload it if it is at
	/// most 1,000,000 bytes, then apply the image locally. The upload runs asynchronously, so the
	/// local texture is set before HttpCallback runs.
	/// </summary>
	private void CustomSkinSelected(string name)
	{
		request?.QueueFree();
		request = new HttpRequest();
		AddChild(request);
		request.RequestCompleted += HttpCallback;
		
		string path = string.Empty;
		if(!GameManager.mobile)
		{
			// On desktop, the name is a file name inside the skins folder; on mobile, it is used
			// as the whole path.
			path = "res://GameData/UserContent/Skins/" + name;
		}
		else
		{
			path = name;
		}

		using var File = FileAccess.Open(path, FileAccess.ModeFlags.Read);
		var fileBytes = File.GetBuffer((long)File.GetLength());

		// The body starts with CRLF before the first boundary. The boundary text must match the
		// one declared in the Content-Type header below.
		List<byte> fileBytesF = new();


		// --- Boundary string
		fileBytesF.AddRange("\r\n--BodyBoundaryHere\r\n".ToUtf8Buffer());

		// --- Content-Disposition
		fileBytesF.AddRange($"Content-Disposition: form-data; name=\"image\"; filename=\"{name.ToLower()}\"\r\n".ToUtf8Buffer());

		// --- Content-Type
		fileBytesF.AddRange("Content-Type: image/png\r\n\r\n".ToUtf8Buffer());

		// --- File Bytes
		fileBytesF.AddRange(fileBytes);

		// --- Final Boundary String
		fileBytesF.AddRange("\r\n--BodyBoundaryHere--\r\n".ToUtf8Buffer());

		byte[] byteArray = fileBytesF.ToArray();

		// Content-Length is the size of the whole multipart body, not of the image alone.
		string[] headers = { "Content-Type: multipart/form-data; boundary=\"BodyBoundaryHere\"", "Content-Length: " + byteArray.Length, "KAI: true" };
		if(fileBytes.Length <= 1000000){request.RequestRaw(KaiMultiplayer.skinserver + "/upload.php", headers, HttpClient.Method.Post, byteArray);}

		Control VC = GetNode<Control>("CustomSkinRect/ScrollContainer/VBoxContainer");

		// Files over 1,000,000 bytes are not uploaded and do not become the local skin. The list is
		// cleared and the grid is shown again.
		if(fileBytes.Length > 1000000)
		{
			foreach(Node n in VC.GetChildren())
			{
				n.QueueFree();
			}
			GetNode<Control>("CustomSkinRect").Visible = false;
			GetNode<Control>("GridContainer").Visible = true;
			return;
		}

		Image image = new Image();
		if(!GameManager.mobile)
		{
			image.Load("res://GameData/UserContent/Skins/" + name);
		}
		else
		{
			image.Load(name);
		}
		ImageTexture texture = new ImageTexture();
		texture.SetImage(image);
		// The skin is applied from the local file, whatever the server answers, and the "menucats"
		// group is told to redraw.
		GameManager.usecustomskin = true;
		GameManager.customskin = texture;
		GetNode<Control>("CustomSkinRect").Visible = false;
		GetNode<Control>("GridContainer").Visible = true;
		foreach(Node n in VC.GetChildren())
		{
			n.QueueFree();
		}
		GetTree().CallGroup("menucats", "UpdateSkin");
	}

	private void _on_dcg_toggled(bool toggle)
	{
		// The toggle switches KaiMultiplayer.internalserver right away and also stores the choice
		// in the saved flags.
		KaiMultiplayer.internalserver = toggle;
		Flags.array[(int)Flags.Saves.GPT] = toggle;
		// The description follows Flags.array[(int)Flags.Saves.GPT], the same flag _Ready uses to set the button.
		if(Flags.array[(int)Flags.Saves.GPT])
		{
			DCGDesc.Text = "Some dialogue will be generated by the DCG. Hints will be given by the DCG Chatbot. (Longer load-times.)";
		}
		else
		{
			DCGDesc.Text = "No dialogue will be generated. Hints will be given by Lucy Fur.";
		}

		Flags.SaveData();
	}

	private void _on_vr_button_pressed(bool toggle)
	{
		// Only the on case acts: it looks up the "SteamVR" interface and turns on XR for this
		// viewport.
		GameManager.VRmode = toggle;

        if (GameManager.VRmode)
        {
            //Engage VR mode
            xrInterface = XRServer.FindInterface("SteamVR");
            GetViewport().UseXR = true;
        }
	}

	private void _on_erase_data_pressed()
	{
		// Only shows the confirmation panel; nothing is erased until confirm is pressed.
		GetNode<Control>("EraseDataRect").Visible = true;
		AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
		GetNode<Control>("GridContainer").Visible = false;
	}
	private void _on_erase_data_confirm_pressed()
	{
		AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
		using var directory = DirAccess.Open("user://");
		string kitten = "kitten";
		if(GameManager.mobile)
		{
			kitten = "mobile";
		}
		directory.Remove(kitten + "0.adoration");
		directory.Remove(kitten + "1.adoration");
		directory.Remove(kitten + "2.adoration");
		GetNode<Control>("EraseDataRect").Visible = false;
		Flags.ResetData();
		GetNode<Load>("/root/Load").LoadScene("uid://et0uuyltq600", true);
	}
	private void _on_erase_data_cancel_pressed()
	{
		AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
		GetNode<Control>("EraseDataRect").Visible = false;
		GetNode<Control>("GridContainer").Visible = true;
	}
	private void _on_load_user_content_toggled(bool toggled)
	{
		// Stores the choice and saves it with the settings, not with the save data.
		GameManager.LoadCustomContent = toggled;

        GetNode<CheckBox>("GridContainer/LoadUserContent").ButtonPressed = GameManager.LoadCustomContent;

		Flags.SaveSettings();
	}
	private void _chat_focus_toggle(bool toggled)
	{
		ReleaseInputOnEnter = toggled;

        GetNode<CheckBox>("GridContainer/ReleaseChat").ButtonPressed = ReleaseInputOnEnter;

		Flags.SaveSettings();
	}
	private void _low_graphics_toggle(bool toggled)
	{
		LowGraphics = toggled;

        GetNode<CheckBox>("GridContainer/FastGraphics").ButtonPressed = LowGraphics;

		Flags.SaveSettings();
	}
	/// <summary>
	/// Plays the same hover sound as SFXHover2. SFXHover1 is used for direct children and custom
	/// skin buttons; SFXHover2 is used for grid and level buttons.
	/// </summary>
	private void SFXHover1()
	{
		AM.Play((int)AudioManager.Ids.MenuHover, 1, 0, 1);
	}
	private void SFXPress()
	{
		AM.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
	}
	private void SFXHover2()
	{
		AM.Play((int)AudioManager.Ids.MenuHover, 1, 0, 1);
	}
}
