using Godot;
using Xunit;
using System;
using System.IO;
using System.Linq;

// Issue 5: J4 main menu, J5 options, J6 save slots.
public class MenuTests
{
	static readonly Ability.Equip[] Defaults = { Ability.Equip.Pickup, Ability.Equip.Heartwand, Ability.Equip.Flight,
		Ability.Equip.Spherewand, Ability.Equip.Cubewand, Ability.Equip.Coaster, Ability.Equip.Marker, Ability.Equip.Rifle };

	static string User(string file) => ProjectSettings.GlobalizePath("user://" + file);

	// A game in progress: every value a slot holds.
	static void Play()
	{
		GameManager.debug = false;
		Flags.ResetData();
		GameManager.username = "Mittens";
		GameManager.customskinpath = "abc";
		GameManager.emerodcount = 7;
		GameManager.CosmeticIds = new byte[] { 1, 2, 3 };
		GameManager.currSkin = 4;
		EmotionManager.npoints = 1; EmotionManager.hpoints = 2; EmotionManager.apoints = 3;
		EmotionManager.spoints = 4; EmotionManager.lpoints = 5; EmotionManager.zpoints = 6;
		GameManager.lastscene = GameManager.FakeLvls[0];
		Ability.unlocked = new() { Ability.Equip.Sword, Ability.Equip.Rifle };
		Flags.array[40] = true;
		GameManager.time = new byte[] { 3, 2, 1 };
		Flags.ints[1] = 9;
	}

	static void AssertPlayed()
	{
		Assert.Equal("Mittens", GameManager.username);
		Assert.Equal("abc", GameManager.customskinpath);
		Assert.Equal(7, GameManager.emerodcount);
		Assert.Equal(new byte[] { 1, 2, 3 }, GameManager.CosmeticIds);
		Assert.Equal(4, GameManager.currSkin);
		Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, new[] { EmotionManager.npoints, EmotionManager.hpoints, EmotionManager.apoints,
			EmotionManager.spoints, EmotionManager.lpoints, EmotionManager.zpoints });
		Assert.Equal(EmotionManager.Emotion.Zeal, EmotionManager.domEmotion);
		Assert.Equal(GameManager.FakeLvls[0], GameManager.lastscene);
		Assert.Equal(new[] { Ability.Equip.Sword, Ability.Equip.Rifle }, Ability.unlocked);
		Assert.True(Flags.array[40]);
		Assert.Equal(new byte[] { 3, 2, 1 }, GameManager.time);
		Assert.Equal(9, Flags.GetValue(Flags.TrackedValue.ColsCollected));
	}

	static void AssertReset()
	{
		Assert.Equal(0, GameManager.emerodcount);
		Assert.DoesNotContain(true, Flags.array);
		Assert.Equal(new int[15], Flags.ints);
		Assert.Equal(new byte[3], GameManager.time);
		Assert.Equal(new byte[3], GameManager.CosmeticIds);
		Assert.Equal(string.Empty, GameManager.lastscene);
		Assert.Equal(Defaults, Ability.unlocked);
	}

	// The menu's scene: the shader background and the embedded options.
	static NewTitle Menu()
	{
		var menu = new NewTitle();
		var suv = new CanvasLayer { Name = "Suv" };
		menu.AddChild(suv);
		suv.AddChild(new TextureRect { Name = "Background", Material = new ShaderMaterial() });
		suv.AddChild(Boot.Options());
		return Boot.Enter(menu);
	}

	static void Finish(int frames = 200) => Boot.Step(frames);

	// Steps the game while the server serves, until done or 200 steps.
	static void Serve(Riptide.Server server, Func<bool> done)
	{
		for (int i = 0; i < 200 && !done(); i++) { server.Update(); System.Threading.Thread.Sleep(5); Boot.Step(); }
	}

	[Fact]
	public void SaveData_RoundTripsASlotThroughItsKeyFile()
	{
		Boot.Start();
		Flags.saveSlot = 2;
		Play();
		Flags.SaveData();

		var lines = File.ReadAllLines(User("kitten2.adoration"));
		Assert.Equal(17, lines.Length);
		Assert.Equal(new[] { "Mittens", "abc", "False" }, lines.Take(3));
		Assert.Equal(Convert.ToBase64String(new byte[] { 3, 2, 1 }), lines[15]);
		Assert.Equal(2, File.ReadAllLines(User("key2.adoration")).Length);

		Flags.ResetData();
		var preview = Flags.PreviewSlot(2);
		Assert.Equal(7, preview.emerodcount);
		Assert.Equal(new byte[] { 3, 2, 1 }, preview.time);
		Assert.Equal(0, GameManager.emerodcount);

		Flags.loadData(2);
		AssertPlayed();
	}

	[Fact]
	public void Settings_RoundTripInTheirLineOrder()
	{
		Boot.Start();
		Flags.saveSlot = 1; GameManager.LoadCustomContent = false; GameManager.MouseSensitivity = 0.5f;
		AudioManager.MusicVolume = 0.25f; AudioManager.SfxVolume = 0.75f; Options.ReleaseInputOnEnter = false; Options.LowGraphics = true;
		Flags.SaveSettings();
		Assert.Equal(new[] { "1", "False", "0.5", "0.25", "0.75", "False", "True" }, File.ReadAllLines(User("settings.adoration")));

		Flags.saveSlot = 0; GameManager.LoadCustomContent = true; GameManager.MouseSensitivity = 0.2f;
		AudioManager.MusicVolume = 1; AudioManager.SfxVolume = 1; Options.ReleaseInputOnEnter = true; Options.LowGraphics = false;
		Flags.LoadSettings();
		Assert.Equal(1, Flags.saveSlot);
		Assert.False(GameManager.LoadCustomContent);
		Assert.Equal(new[] { 0.5f, 0.25f, 0.75f }, new[] { GameManager.MouseSensitivity, AudioManager.MusicVolume, AudioManager.SfxVolume });
		Assert.False(Options.ReleaseInputOnEnter);
		Assert.True(Options.LowGraphics);
	}

	[Fact]
	public void AndroidSave_KeepsItsOwnOrder()
	{
		Boot.Start();
		Flags.saveSlot = 1;
		Play();
		Flags.SaveAndroid();
		var lines = File.ReadAllLines(User("mobile1.adoration"));
		Assert.Equal(new[] { "Mittens", "4", "7" }, lines.Take(3));
		Assert.Equal(new[] { "6", "5", GameManager.FakeLvls[0] }, lines.Skip(10).Take(3));

		Flags.ResetData();
		Assert.Equal(7, Flags.PreviewSlotAndroid(1).emerodcount);
		Flags.LoadAndroid(1);
		GameManager.customskinpath = "abc";
		AssertPlayed();
	}

	[Fact]
	public void UnreadableSlots_ResetProgressOrStayUnread()
	{
		Boot.Start();
		Flags.saveSlot = 0;
		Play();
		Flags.SaveData();
		var file = User("kitten0.adoration");
		var lines = File.ReadAllLines(file);

		// A flags line that no longer decrypts: loadData's catch resets progress.
		lines[14] = Convert.ToBase64String(new byte[5]);
		File.WriteAllLines(file, lines);
		Flags.loadData(0);
		AssertReset();

		// Without its key file the slot shows no preview.
		File.Delete(User("key0.adoration"));
		Assert.Null(Flags.PreviewSlot(0));
	}

	[Fact]
	public void NewTitle_ShowsTheSlotsAndStartsThePickedOne()
	{
		Boot.Start();
		Flags.saveSlot = 1;
		Play();
		Flags.SaveData();
		Flags.saveSlot = 0;
		Flags.ResetData();

		var menu = Menu();
		Assert.Equal("x7      01:02:03", menu.GetNode<Label>("Suv/MainScreen/SaveSlots/Slot1/Label").Text);
		Assert.Equal("", menu.GetNode<Label>("Suv/MainScreen/SaveSlots/Slot0/Label").Text);

		menu.Call("_on_begin_pressed");
		Assert.False(menu.GetNode<Control>("Suv/MainScreen/VBoxContainer").Visible);
		Assert.True(menu.GetNode<Control>("Suv/MainScreen/SaveSlots").Visible);
		menu.Call("_on_save_slot_selected", 1);
		Assert.Equal(7, GameManager.emerodcount);
		Assert.Equal(1, Flags.saveSlot);
		Finish();
		Assert.Equal("uid://catiwfn1elcm3", Boot.Tree.RequestedScenePath);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void NewTitle_TheCurrentSlotKeepsMemoryAndATrappedSlotResumesItsScene()
	{
		Boot.Start();
		Flags.saveSlot = 0;
		Play();
		Flags.array[53] = true;
		var menu = Menu();
		menu.Call("_on_begin_pressed");
		menu.Call("_on_save_slot_selected", 0);
		Assert.Equal(7, GameManager.emerodcount);
		Finish();
		Assert.Equal(GameManager.FakeLvls[0], Boot.Tree.RequestedScenePath);
	}

	[Fact]
	public void NewTitle_StatusFollowsTheClient()
	{
		foreach (var refuse in new[] { false, true })
		{
			Boot.Start();
			var server = new Riptide.Server();
			server.Start(0);
			if (refuse) server.CheckConnection = m => Riptide.Message.Create(Riptide.MessageSendMode.Reliable).AddInt(1);
			KaiMultiplayer.address = "127.0.0.1:" + server.Port;
			var status = Menu().GetNode<RichTextLabel>("Suv/Status");
			KaiMultiplayer.Connect();
			Boot.Step();
			Assert.Contains("Connecting...", status.Text);
			Serve(server, () => !KaiMultiplayer.client.IsConnecting);
			Boot.Step();
			server.Stop();
			Assert.Contains(refuse ? "Client and server version do not match!" : "Connected.", status.Text);
		}
	}

	[Fact]
	public void Title_BeginStartsTheGame()
	{
		Boot.Start();
		Flags.ResetData();
		var title = new Title();
		var suv = new CanvasLayer { Name = "Suv" };
		title.AddChild(suv);
		suv.AddChild(new TextureRect { Name = "Background", Material = new ShaderMaterial() });
		var cat = new Node3D { Name = "RootNode" };
		title.AddChild(cat);
		cat.AddChild(new Node3D { Name = "cu_cat" });
		cat.GetChild(0).AddChild(new Skeleton3D { Name = "Skeleton3D" });
		cat.GetChild(0).GetChild(0).AddChild(new MeshInstance3D { Name = "cu_cat_mesh", MaterialOverride = new StandardMaterial3D() });
		Boot.Enter(title);
		title.Call("_on_begin_pressed");
		Assert.False(suv.Visible);
		Finish();
		Assert.Equal("uid://catiwfn1elcm3", Boot.Tree.RequestedScenePath);
	}

	[Fact]
	public void Options_ShowsTheValuesAndStoresChanges()
	{
		Boot.Start();
		Flags.saveSlot = 0;
		Play();
		AudioManager.MusicVolume = 0.5f;
		Options.ReleaseInputOnEnter = true;
		var o = Boot.Enter(Boot.Options());
		Assert.Equal("Mittens", o.GetNode<LineEdit>("GridContainer/UsernameEdit").Text);
		Assert.Equal(4, o.GetNode<OptionButton>("GridContainer/SkinSelector").Selected);
		Assert.Equal(0.5, o.GetNode<HSlider>("GridContainer/MVolume").Value, 3);
		Assert.True(o.GetNode<CheckBox>("GridContainer/ReleaseChat").ButtonPressed);

		o.Call("_on_username_edit_text_submitted", "Tabby");
		o.Call("_on_item_selected", 2);
		o.GetNode<HSlider>("GridContainer/MVolume").Value = 0.25;
		o.Call("_on_m_volume_drag_ended", true);
		o.Call("_chat_focus_toggle", false);
		Assert.False(o.GetNode<CheckBox>("GridContainer/ReleaseChat").ButtonPressed);

		Flags.ResetData();
		Flags.loadData(0);
		Assert.Equal("Tabby", GameManager.username);
		Assert.Equal(2, GameManager.currSkin);
		var settings = File.ReadAllLines(User("settings.adoration"));
		Assert.Equal("0.25", settings[3]);
		Assert.Equal("False", settings[5]);
	}

	[Fact]
	public void Dcg_AfterARestartTheSavedSettingStillPicksTheServerOnThisMachine()
	{
		Boot.Start();
		Flags.saveSlot = 0;
		Flags.SaveSettings();
		Play();
		Boot.Enter(Boot.Options()).Call("_on_dcg_toggled", true);
		var local = new Riptide.Server();
		local.Start(25595);
		try
		{
			Boot.Tree = Host.Start(null, "--server=127.0.0.1:9"); // a restart: same user folder, the toggle's static back to its default; another server named
			KaiMultiplayer.internalserver = false;
			Boot.Scene<Init>();
			Serve(local, () => KaiMultiplayer.client.IsConnected);
			Assert.True(Flags.array[20]);
			Assert.Single(local.ClientIds);
		}
		finally { KaiMultiplayer.client.Disconnect(); local.Stop(); }
	}

	[Fact]
	public void EraseData_RemovesTheThreeSlotsAndResetsProgress()
	{
		Boot.Start();
		Play();
		for (byte s = 0; s < 3; s++) { Flags.saveSlot = s; Flags.SaveData(); }
		var o = Boot.Enter(Boot.Options());
		o.Call("_on_erase_data_pressed");
		Assert.True(o.GetNode<Control>("EraseDataRect").Visible);
		o.Call("_on_erase_data_confirm_pressed");
		Assert.False(File.Exists(User("kitten0.adoration")) || File.Exists(User("kitten1.adoration")) || File.Exists(User("kitten2.adoration")));
		AssertReset();
		Finish();
		Assert.Equal("uid://et0uuyltq600", Boot.Tree.RequestedScenePath);
	}

	[Fact]
	public void CustomSkinList_ShowsThePngsOfTheSkinsFolder()
	{
		Boot.Start();
		var o = Boot.Enter(Boot.Options());
		var was = Boot.SkinsRes(("tabby.png", new byte[8]), ("notes.txt", new byte[0]));
		try { o.Call("_on_use_custom_skin_pressed"); }
		finally { System.Environment.SetEnvironmentVariable("GODOT_RES_DIR", was); }
		var list = o.GetNode("CustomSkinRect/ScrollContainer/VBoxContainer").GetChildren().Select(b => ((Godot.Button)b).Text);
		Assert.Equal(new[] { "Back", "tabby.png" }, list);
		Assert.True(o.GetNode<Control>("CustomSkinRect").Visible);
	}
}
