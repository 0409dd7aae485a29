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

	public static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++) Tree.Step(1.0 / 60);
	}
}
