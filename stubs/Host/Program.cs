// The start of the stand-in build: it does the engine's part (the SceneTree, the autoloads that project.godot lists,
// the main scene and the frames) and no more. `dotnet run --project stubs/Host -- [frames] [script] [-- user args]`
using Godot;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

public static class Host
{
	// The client talks to the servers on this machine unless the user args name others.
	static readonly string[] LocalServers = { "--server=127.0.0.1:25595", "--skins=http://127.0.0.1:25596" };

	public static SceneTree Start(string scene, params string[] userArgs)
	{
		OS.SetCmdlineUserArgs(userArgs.Concat(LocalServers.Where(s => !userArgs.Any(a => a.StartsWith(s[..(s.IndexOf('=') + 1)])))).ToArray());
		var tree = new SceneTree();
		var autoloads = File.ReadLines(ProjectSettings.GlobalizePath("res://project.godot"))
			.SkipWhile(l => l != "[autoload]").Skip(1).TakeWhile(l => !l.StartsWith('[')).Where(l => l.Contains('='));
		foreach (var line in autoloads)
		{
			var node = Script(line.Split('"')[1].TrimStart('*'));
			node.Name = line[..line.IndexOf('=')];
			// AudioManager's scene (not written) holds one player per sound id, in id order.
			if (node is AudioManager)
				foreach (var id in Enum.GetValues<AudioManager.Ids>()) node.AddChild(new AudioStreamPlayer { Name = id.ToString() });
			tree.Root.AddChild(node);
		}
		if (scene != null)
		{
			tree.CurrentScene = Script($"res://src/{scene}.cs");
			tree.Root.AddChild(tree.CurrentScene);
		}
		return tree;
	}

	static Node Script(string path) => (Node)Activator.CreateInstance(typeof(Host).Assembly.GetTypes()
		.First(t => t.GetCustomAttributes<ScriptPathAttribute>().Any(a => a.Path == path)));

	static int Main(string[] args)
	{
		var own = args.TakeWhile(a => a != "--").ToArray();
		var tree = Start(own.Length > 1 ? own[1] : "Init", args.SkipWhile(a => a != "--").Skip(1).ToArray());
		var limit = own.Length > 0 ? long.Parse(own[0]) : long.MaxValue;
		while (!tree.QuitRequested && tree.FrameCount < limit)
		{
			tree.Step(1.0 / 60);
			Thread.Sleep(16);
		}
		return tree.ExitCode;
	}
}
