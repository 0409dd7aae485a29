using Godot;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Boot
{
	public static SceneTree Tree;

	// A fresh tree with the autoloads, as the start makes it, and a fresh user:// folder.
	public static SceneTree Start()
	{
		var user = Path.Combine(Path.GetTempPath(), "user-" + Guid.NewGuid().ToString("N"));
		System.Environment.SetEnvironmentVariable("GODOT_USER_DIR", user);
		System.Environment.SetEnvironmentVariable("GODOT_RES_DIR", Path.GetDirectoryName(Here()) + "/..");
		Input.Reset();
		return Tree = Host.Start(null);
	}

	static string Here([CallerFilePath] string path = null) => path;

	// A new game as Init leaves it in a release build: offline, full hp, in control, no load running.
	public static void NewGame()
	{
		Start();
		Flags.ResetData();
		Load.loading = false;
		GameManager.hascontrol = true;
		GameManager.debug = false;
		GameManager.offline = true;
		GameManager.warppos = 0;
		player.hp = 6;
	}

	// Makes a new script node the current scene, as a scene change would.
	public static T Scene<T>() where T : Node, new() => Enter(new T());

	public static T Enter<T>(T scene) where T : Node
	{
		Tree.CurrentScene = scene;
		Tree.Root.AddChild(scene);
		return scene;
	}

	// The player as its scene holds it: the skin texture and mesh, the Ability child as Equip (group Equip), group Player, on the floor.
	public static player Player(Node parent)
	{
		ResourceLoader.Load<CompressedTexture2D>(GameManager.skinsArray[GameManager.currSkin]);
		var p = new player();
		p.GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").MaterialOverride = new StandardMaterial3D();
		p.Equip = new Ability { Name = "Ability" };
		p.AddChild(p.Equip);
		p.Equip.AddToGroup("Equip");
		p.AddToGroup("Player");
		p.OnFloor = true;
		parent.AddChild(p);
		return p;
	}

	// The options scene with the exports it gives.
	public static Options Options()
	{
		var o = new Options { Name = "Options" };
		o.Set("DCG", new CheckButton());
		o.Set("DCGDesc", new Label());
		return o;
	}

	// Makes a res:// folder of its own, with these files in its skins folder, the game's res://; returns the one it replaces.
	public static string SkinsRes(params (string name, byte[] data)[] files)
	{
		var res = Path.Combine(Path.GetTempPath(), "res-" + Guid.NewGuid().ToString("N"));
		var skins = Directory.CreateDirectory(Path.Combine(res, "GameData/UserContent/Skins")).FullName;
		foreach (var (name, data) in files) File.WriteAllBytes(Path.Combine(skins, name), data);
		var was = System.Environment.GetEnvironmentVariable("GODOT_RES_DIR");
		System.Environment.SetEnvironmentVariable("GODOT_RES_DIR", res);
		return was;
	}

	public static AudioManager Audio => Tree.Root.GetNode<AudioManager>("AudioManager");
	public static AudioStreamPlayer Sound(int id) => Audio.sounds[id];

	// Counts the ends of plays of sound id (a played sound finishes on the next frame).
	public static Func<int> Heard(int id)
	{
		int n = 0;
		Sound(id).Finished += () => n++;
		return () => n;
	}

	public static void Press(string action, int frames = 1)
	{
		Input.ActionPress(action);
		Step(frames);
		Input.ActionRelease(action);
	}

	public static void Until(Func<bool> done, int max = 1200)
	{
		for (int i = 0; i < max && !done(); i++) Step();
		Assert.True(done());
	}

	// The level's UserInterface layer with the GameUI its scene holds (materials, atlas textures, the mood icon).
	public static GameUI Hud(Node level) => Hud<GameUI>(level);

	public static T Hud<T>(Node level) where T : GameUI, new()
	{
		var ui = new T { Name = "GameUI" };
		var bar = new HBoxContainer { Name = "HBoxContainer", Material = new ShaderMaterial() };
		ui.AddChild(bar);
		bar.AddChild(new Control { Name = "Ability" });
		bar.GetChild(0).AddChild(new TextureRect { Name = "abilityrect", Texture = new AtlasTexture() });
		bar.AddChild(new TextureRect { Name = "HPMeter", Texture = new AtlasTexture() });
		ui.AddChild(new TextureRect { Name = "SentchatTex", Material = new ShaderMaterial() });
		ui.AddChild(new TextureRect { Name = "mood", Visible = false });
		ui.AddChild(new AnimationPlayer { Name = "moodanimate" });
		var layer = new CanvasLayer { Name = "UserInterface" };
		layer.AddChild(ui);
		level.AddChild(layer);
		return ui;
	}

	public static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++) Tree.Step(1.0 / 60);
	}
}
