// Stand-in for Godot's C# API (GodotSharp): GD, OS, Engine, DisplayServer and StringExtensions. Own code, written from the game's callers.
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace Godot
{
	public static partial class GD
	{
		private static Random _rng = new Random();

		public static void Print(string what) => Console.WriteLine(what);
		public static void Print(params object[] what) => Console.WriteLine(Join(what));
		public static void PrintErr(string what) => Console.Error.WriteLine(what);
		public static void PrintErr(params object[] what) => Console.Error.WriteLine(Join(what));
		private static string Join(object[] what) => what == null ? "null" : string.Concat(what.Select(o => o == null ? "null" : VariantConv.Str(o)));

		public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
		public static Resource Load(string path) => ResourceLoader.Load(path);

		public static void Randomize() { lock (_rng) _rng = new Random(); }
		public static float Randf() { lock (_rng) return (float)_rng.NextDouble(); }
		public static double RandRange(double from, double to) { lock (_rng) return from + _rng.NextDouble() * (to - from); }
		public static int RandRange(int from, int to) { lock (_rng) return _rng.Next(Math.Min(from, to), Math.Max(from, to) + 1); }
	}

	public static partial class OS
	{
		private static string[] _userArgs = System.Array.Empty<string>();

		// stand-in only: the host passes what followed "--" on its command line.
		public static void SetCmdlineUserArgs(string[] args) => _userArgs = args ?? System.Array.Empty<string>();
		public static string[] GetCmdlineUserArgs() => _userArgs.ToArray();

		// An exported release build on Linux.
		public static string GetName() => "Linux";
		/// <summary>
		/// The answer comes from a fixed tag list whatever the host is, whereas Godot reports the
		/// tags of the running build and platform.
		/// </summary>
		public static bool HasFeature(string tagName) => tagName is "release" or "template" or "pc" or "linux" or "x86_64" or "64";
		public static bool RequestPermissions() => true;
		/// <summary>
		/// The alert only goes to standard output here, whereas Godot shows a blocking dialog.
		/// </summary>
		public static void Alert(string text, string title = "Alert!") => Console.WriteLine($"{title}: {text}");
		public static void DelayMsec(int msec) => Thread.Sleep(msec);
	}

	public static partial class Engine
	{
		public static double TimeScale { get; set; } = 1;
		public static int MaxFps { get; set; }
		public static bool IsEditorHint() => false;
		public static MainLoop GetMainLoop() => SceneTree.Instance;
	}

	public static partial class DisplayServer
	{
		public enum WindowMode : long { Windowed = 0, Fullscreen = 3 }
		public enum VSyncMode : long { Disabled = 0, Enabled = 1 }

		private static WindowMode _mode;
		private static VSyncMode _vsync = VSyncMode.Enabled;
		public static WindowMode WindowGetMode(int windowId = 0) => _mode;
		public static void WindowSetMode(WindowMode mode, int windowId = 0) => _mode = mode;
		public static void WindowSetVsyncMode(VSyncMode vsyncMode, int windowId = 0) => _vsync = vsyncMode;
	}

	public static partial class StringExtensions
	{
		public static byte[] ToUtf8Buffer(this string instance) => Encoding.UTF8.GetBytes(instance ?? "");
		public static string ReplaceN(this string instance, string what, string forwhat) =>
			string.IsNullOrEmpty(what) ? instance : instance.Replace(what, forwhat, StringComparison.OrdinalIgnoreCase);
	}
}
