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

	// Makes a new script node the current scene, as a scene change would.
	public static T Scene<T>() where T : Node, new()
	{
		var scene = new T();
		Tree.CurrentScene = scene;
		Tree.Root.AddChild(scene);
		return scene;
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
