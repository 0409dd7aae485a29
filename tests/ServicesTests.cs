/*
 * Tests for the global services and the HUD, run through the Boot harness. Each test calls
 * Boot.Start, builds nodes or a level, advances frames with Boot.Step and sends input with
 * Boot.Press or Input.ParseInputEvent. It then checks static state on GameManager, Load, Flags and
 * EmotionManager, along with node properties. Static fields set by one test carry into later ones
 * in the same process, so some tests reset debug or Flags when they end.
 */
using Godot;
using Xunit;
using System.IO;
using System.Linq;

// Issue 6: J2 scene change, J3 global services, J7 HUD, pause, status and progress map.
public class ServicesTests
{
	// A level with its UserInterface layer and the GameUI the scene would hold, with the pause menu hidden.
	static GameUI Hud(string level = "Outside")
	{
		var root = new Node3D { Name = level, SceneFilePath = "res://Scenes/Levels/" + level + ".tscn" };
		var ui = Boot.Hud(root);
		// PauseMenu and Emerods start hidden so the tests can see pausing turn them on.
		ui.AddChild(new VBoxContainer { Name = "PauseMenu", Visible = false });
		ui.AddChild(new Label { Name = "Emerods", Visible = false });
		Boot.Enter(root);
		return ui;
	}

	// Steps until the scene change that Load runs is over.
	static void Finish()
	{
		// The 400-step cap stops a load that never ends from looping forever; the Assert then
		// fails the test instead.
		for (int i = 0; i < 400 && Load.loading; i++) Boot.Step();
		Assert.False(Load.loading);
	}

	[Fact]
	public void LoadScene_FadesLoadsChangesAndGivesControlBack()
	{
		Boot.Start();
		var old = Hud();
		var load = Boot.Tree.Root.GetNode<Load>("Load");
		load.LoadScene("uid://catiwfn1elcm3");
		// This second call comes while the first is still loading, and the test later expects the
		// first path, so a call made mid-load does not replace the target.
		load.LoadScene("uid://et0uuyltq600");
		Assert.True(Load.loading);
		Assert.False(GameManager.hascontrol);
		Assert.True(load.GetNode<ColorRect>("CanvasLayer/Fade").Visible);
		Boot.Step(30);
		// After 30 steps the fade is still running, so the current scene is still the old level
		// root, the grandparent of the GameUI under its UserInterface layer.
		Assert.Same(old.GetParent().GetParent(), Boot.Tree.CurrentScene);
		Finish();
		Assert.Equal("uid://catiwfn1elcm3", Boot.Tree.RequestedScenePath);
		Assert.True(GameManager.hascontrol);
		Assert.False(load.GetNode<ColorRect>("CanvasLayer/Fade").Visible);

		// Without the fade the scene changes at once, and the load ends with control given back.
		load.LoadScene("uid://et0uuyltq600", false);
		// One step lets the unfaded change begin before Finish waits for the load to end.
		Boot.Step();
		Finish();
		Assert.Equal("uid://et0uuyltq600", Boot.Tree.RequestedScenePath);
		Assert.True(GameManager.hascontrol);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void GameManager_TogglesFullscreen()
	{
		Boot.Start();
		var start = DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen;
		// The window mode is pressed twice, expected to flip away from its starting state and then
		// back, so the window ends as it began.
		foreach (var full in new[] { !start, start })
		{
			Boot.Press("fullscreen");
			Boot.Step();
			Assert.Equal(full, DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen);
		}
	}

	[Fact]
	public void PlayClock_CountsSecondsMinutesAndHours()
	{
		Boot.Start();
		// The bytes are ordered seconds, minutes, hours; each 62-step run must add one second, so
		// 58 becomes 59, and then 59 wraps to 0 and carries through minutes 59 to 0 into hours 0
		// to 1.
		GameManager.time = new byte[] { 58, 59, 0 };
		Boot.Step(62);
		Assert.Equal(new byte[] { 59, 59, 0 }, GameManager.time);
		Boot.Step(62);
		Assert.Equal(new byte[] { 0, 0, 1 }, GameManager.time);
	}

	[Fact]
	public void PrintDebug_KeepsAboutFiveLines()
	{
		GameManager.debug = true;
		Boot.Start();
		// Nine lines are written with the last as an error, so the checks show older lines such as
		// line3 dropped and the error wrapped in a red tag.
		for (int i = 0; i < 9; i++) GameManager.PrintDebug("line" + i, i == 8 ? GameManager.OutputType.Error : GameManager.OutputType.Standard);
		var text = GameManager.DebugOut.Text;
		Assert.InRange(GameManager.DebugOut.GetLineCount(), 4, 5);
		Assert.EndsWith("[color=red]line8[/color]", text);
		Assert.DoesNotContain("line3", text);
		// debug is turned off again so later tests run without debug output.
		GameManager.debug = false;
	}

	[Fact]
	public void AudioManager_PlaysFadesAndStopsSoundsById()
	{
		Boot.Start();
		AudioManager.MusicVolume = 0.5f;
		AudioManager.SfxVolume = 0.25f;
		// Sounds 1 and 4 join the Music group with long streams so they count as music and do not
		// end during the steps.
		Boot.Sound(1).AddToGroup("Music");
		Boot.Sound(4).AddToGroup("Music");
		Boot.Sound(1).Stream = new AudioStream { Length = 100 };
		Boot.Sound(4).Stream = new AudioStream { Length = 100 };

		// A fade-in ends at the level times the music volume, though other sounds play meanwhile.
		Boot.Audio.Play(1, 1, 0.5f, 0);
		Boot.Audio.Play(30, 2, 0, 0);
		// Sound 30 is not music, so it is expected to start at once with pitch 2 and the sfx
		// volume of 0.25.
		Assert.True(Boot.Sound(30).Playing);
		Assert.Equal(2, Boot.Sound(30).PitchScale);
		Assert.Equal(0.25f, Boot.Sound(30).VolumeLinear, 3);
		Boot.Step(40);
		Assert.Equal(0.5f, Boot.Sound(1).VolumeLinear, 3);
		Assert.Equal(0.25f, Boot.Sound(30).VolumeLinear, 3);

		// solo pauses the music and plays its song; Stop fades that id out and stops it, though another stop runs
		// meanwhile, and the music goes on.
		Boot.Audio.solo(4, 0.1f);
		// solo pauses the running music (sound 1) instead of stopping it, which lets it resume
		// later.
		Assert.True(Boot.Sound(1).StreamPaused);
		Assert.True(Boot.Sound(4).Playing && !Boot.Sound(4).StreamPaused);
		Boot.Audio.Stop(4, 0.5f);
		// Two stops overlap here; after 40 steps only sound 4 has ended and sound 1 plays unpaused
		// again.
		Boot.Audio.Stop(30, 0.1f);
		Boot.Step(40);
		Assert.False(Boot.Sound(4).Playing);
		Assert.True(Boot.Sound(1).Playing);
		Assert.False(Boot.Sound(1).StreamPaused);

		Boot.Audio.StopAll();
		Assert.False(Boot.Sound(1).Playing);
	}

	[Fact]
	public void Draw3D_DrawsAndFreesItsShapes()
	{
		Boot.Start();
		var draw = Boot.Tree.Root.GetNode<Draw3D>("Draw3d");
		draw.drawLine(Vector3.Zero, Vector3.One, Colors.Red, 0.5f);
		draw.drawCircle(Vector3.Up, 1);
		// The shapes are direct children of the root in draw order, the line first and the circle
		// second.
		var shapes = Boot.Tree.Root.GetChildren().OfType<MeshInstance3D>().ToArray();
		Assert.Equal(2, shapes.Length);
		Assert.IsType<ImmediateMesh>(shapes[0].Mesh);
		Assert.Equal(Vector3.Up, shapes[1].Position);
		// The circle, drawn with no duration, is gone within 2 steps, while the line with its 0.5
		// duration lasts longer but is freed by 40 more steps.
		Boot.Step(2);
		Assert.False(GodotObject.IsInstanceValid(shapes[1]));
		Assert.True(GodotObject.IsInstanceValid(shapes[0]));
		Boot.Step(40);
		Assert.False(GodotObject.IsInstanceValid(shapes[0]));
	}

	[Fact]
	public void GameUI_ShowsTheHudAndPausesOnPause()
	{
		Boot.Start();
		GameManager.offline = true;
		GameManager.col = 12;
		GameManager.emerodcount = 5;
		player.hp = 3;
		// The HUD values and control are set before the pause so the checks below can see each one
		// change.
		GameManager.hascontrol = true;
		Boot.Sound(1).AddToGroup("Music");
		Boot.Sound(1).Stream = new AudioStream { Length = 100 };
		Boot.Sound(1).Play();
		var ui = Hud();
		Boot.Press("pause");
		Assert.Equal("12", ui.GetNode<Label>("HBoxContainer/CoinTexture/CoinsLabel").Text);
		// With hp 3 the HP meter is expected to show the 256-square cell at x 0, y 256 of its
		// atlas.
		Assert.Equal(new Rect2(new Vector2(0, 256), new Vector2(256, 256)), ((AtlasTexture)ui.GetNode<TextureRect>("HBoxContainer/HPMeter").Texture).Region);
		Assert.True(ui.GetNode<Control>("PauseMenu").Visible);
		Assert.Equal("x5", ui.GetNode<Label>("Emerods").Text);
		Assert.True(Boot.Tree.Paused);
		Assert.True(Boot.Sound(1).StreamPaused);
		Assert.False(GameManager.hascontrol);

		// Resume has to undo each pause effect: the menu, tree pause, music pause and control.
		ui.Call("_on_resume_pressed");
		Assert.False(ui.GetNode<Control>("PauseMenu").Visible);
		Assert.False(Boot.Tree.Paused);
		Assert.False(Boot.Sound(1).StreamPaused);
		Assert.True(GameManager.hascontrol);

		// On mobile the touch controls hide while the menu shows.
		GameManager.mobile = true;
		// The handler is called directly because the menu's visibility does not change here;
		// mobile is reset before the assert so later tests see desktop.
		ui.Call("_on_pause_menu_visibility_changed");
		GameManager.mobile = false;
		Assert.False(ui.GetNode<Control>("Mobile").Visible);
	}

	[Fact]
	public void PauseMenuButtons_GoWhereTheySay()
	{
		Boot.Start();
		GameManager.debug = false;
		Flags.saveSlot = 0;
		// Save slot 0 is reset so the save file checked below carries slot number 0 in its name.
		Flags.ResetData();
		var gm = Boot.Tree.Root.GetNode<GameManager>("GameManager");
		foreach (var (button, goes) in new[] { ("_on_menu_pressed", "uid://et0uuyltq600"), ("_on_go_home_pressed", "uid://catiwfn1elcm3"),
			("_on_reset_level_pressed", "res://Scenes/Levels/Outside.tscn") })
		{
			// A fresh level is built each pass, since the previous button changed the scene.
			var ui = Hud();
			// Each button runs on a paused tree and must unpause it before loading.
			gm.Pause();
			ui.Call(button);
			Assert.False(Boot.Tree.Paused);
			Finish();
			Assert.Equal(goes, Boot.Tree.RequestedScenePath);
		}
		Assert.True(File.Exists(ProjectSettings.GlobalizePath("user://kitten0.adoration")));

		// With this flag set, the GoHome button is expected to be disabled.
		Flags.array[53] = true;
		var last = Hud();
		Assert.True(last.GetNode<TextureButton>("PauseMenu/GoHome").Disabled);
		last.Call("_on_shutdown_pressed");
		Assert.True(Boot.Tree.QuitRequested);
		Flags.ResetData();
	}

	[Fact]
	public void AnalogStick_MovesThePlayerThroughGameUI()
	{
		Boot.Start();
		var ui = Hud();
		var stick = new MobileAnalogstick();
		ui.AddChild(stick);
		stick.Connect(MobileAnalogstick.SignalName.AnalogChange, new Callable(ui, "OnVStickChange"));
		// The drag starts from the stick's default position, so 30 pixels right gives full
		// move_right strength.
		Input.ParseInputEvent(new InputEventScreenDrag { Index = 0, Position = new Vector2(30, 0) });
		Assert.Equal(1, Input.GetActionStrength("move_right"), 3);
		// Moving the drag straight up releases move_right and gives full move_forward.
		Input.ParseInputEvent(new InputEventScreenDrag { Index = 0, Position = new Vector2(0, -30) });
		Assert.False(Input.IsActionPressed("move_right"));
		Assert.Equal(1, Input.GetActionStrength("move_forward"), 3);
		// Lifting the touch is expected to zero all four move actions.
		Input.ParseInputEvent(new InputEventScreenTouch { Index = 0, Pressed = false });
		Assert.Equal(Vector2.Zero, Input.GetVector("move_left", "move_right", "move_forward", "move_back"));
	}

	[Fact]
	public void StatusPanel_ShowsTheSixEmotionValues()
	{
		Boot.Start();
		EmotionManager.npoints = 1; EmotionManager.hpoints = 2; EmotionManager.apoints = 3;
		EmotionManager.spoints = 4; EmotionManager.lpoints = 5; EmotionManager.zpoints = 6;
		var ui = Hud();
		var status = new Status { Visible = false };
		// Each bar is set on the Status property of the same name, so the values 1 to 6 follow the
		// order None, Happy, Anger, Stress, Love, Zeal.
		var bars = new[] { "None", "Happy", "Anger", "Stress", "Love", "Zeal" }.Select(n => { var b = new ProgressBar(); status.Set(n, b); return b; }).ToArray();
		ui.AddChild(status);
		ui.Set("status", status);
		ui.Call("_on_status_pressed");
		// The visibility handler is called directly, which fills the bars from EmotionManager.
		status.Call("_on_visibility_changed");
		Assert.True(status.Visible);
		Assert.False(ui.GetNode<Control>("PauseMenu").Visible);
		Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, bars.Select(b => b.Value));
		status.Call("_on_button_pressed");
		Assert.False(status.Visible);
		Assert.True(ui.GetNode<Control>("PauseMenu").Visible);
	}

	[Fact]
	public void ProgressMap_ShowsVisitedWorldsAndTravelsFromTheInterior()
	{
		Boot.Start();
		Flags.ResetData();
		// These four flags decide which marker children the map shows for the Outdoors and
		// Interior tiles.
		Flags.array[2] = Flags.array[18] = Flags.array[19] = Flags.array[16] = true;
		var ui = Hud("Interior");
		var map = new Progress { Visible = false };
		var grid = new GridContainer();
		var tiles = new[] { "Outdoors", "Interior", "Dressup" }.Select(n =>
		{
			var t = new TextureRect { Name = n };
			for (int i = 0; i < 3; i++) t.AddChild(new TextureRect { Visible = false });
			grid.AddChild(t);
			return t;
		}).ToArray();
		map.AddChild(grid);
		// The grid is set on the map's g property, which the map reads for its tiles.
		map.Set("g", grid);
		ui.AddChild(map);
		ui.Set("progress", map);
		ui.Call("_on_progress_pressed");
		map.Call("_on_visibility_changed");
		Assert.Equal(new[] { true, false, false }, tiles[0].GetChildren().Select(c => ((Control)c).Visible));
		Assert.Equal(new[] { true, true, true }, tiles[1].GetChildren().Select(c => ((Control)c).Visible));
		// The current level is Interior, and the test expects the Interior tile's texture to be
		// set to this path.
		Assert.Equal("uid://b13drnpt3v8o1", tiles[1].Texture.ResourcePath);

		var click = new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true };
		tiles[2].EmitSignal(Control.SignalName.GuiInput, click);
		// A click on the Dressup tile is expected to start no load.
		Assert.False(Load.loading);
		tiles[1].EmitSignal(Control.SignalName.GuiInput, click);
		// A click on the Interior tile hides the map and starts a load to the path checked after
		// Finish.
		Assert.False(map.Visible);
		Finish();
		Assert.Equal("uid://bk7iuqc8xpmw1", Boot.Tree.RequestedScenePath);
		Flags.ResetData();
	}
}
