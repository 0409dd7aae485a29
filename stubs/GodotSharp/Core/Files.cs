// Stand-in for Godot's C# API (GodotSharp): FileAccess, DirAccess, ProjectSettings (res:// and user://), ResourceLoader and PackedScene. Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Godot
{
	public static partial class ProjectSettings
	{
		// res:// is GODOT_RES_DIR, else the folder holding project.godot above the program; user:// is GODOT_USER_DIR, else a folder in the user's data.
		internal static string ResDir
		{
			get
			{
				var env = System.Environment.GetEnvironmentVariable("GODOT_RES_DIR");
				if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
				for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "project.godot"))) return d.FullName;
				return Directory.GetCurrentDirectory();
			}
		}

		internal static string UserDir
		{
			get
			{
				var env = System.Environment.GetEnvironmentVariable("GODOT_USER_DIR");
				var dir = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
					: Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "godot", "app_userdata", "game");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string GlobalizePath(string path)
		{
			if (path == null) return null;
			if (path.StartsWith("res://")) return Path.Combine(ResDir, path.Substring(6));
			if (path.StartsWith("user://")) return Path.Combine(UserDir, path.Substring(7));
			return path;
		}

		// Values of project.godot ("section/key"), with the engine's defaults for those the game reads.
		public static Variant GetSetting(string name, Variant defaultValue = default)
		{
			var file = Path.Combine(ResDir, "project.godot");
			if (File.Exists(file))
			{
				string section = "";
				foreach (var raw in File.ReadAllLines(file))
				{
					var line = raw.Trim();
					if (line.StartsWith("[")) { section = line.Trim('[', ']'); continue; }
					int eq = line.IndexOf('=');
					if (eq <= 0 || line.StartsWith(";")) continue;
					var key = (section.Length > 0 ? section + "/" : "") + line.Substring(0, eq).Trim();
					if (key != name) continue;
					var val = line.Substring(eq + 1).Trim();
					// Unlike Godot, which returns typed values, quoted strings only lose their
					// outer quotes (escapes stay), and anything that is not a bool or number, such
					// as a Vector2(...) or an array, comes back as its raw text.
					if (val.StartsWith("\"")) return val.Trim('"');
					if (val == "true" || val == "false") return val == "true";
					if (long.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
					if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
					return val;
				}
			}
			return name switch
			{
				"physics/3d/default_gravity" => 9.8,
				"physics/2d/default_gravity" => 980.0,
				_ => defaultValue
			};
		}
	}

	public partial class FileAccess : RefCounted
	{
		public enum ModeFlags : long { Read = 1, Write = 2 }

		private string _path;
		private byte[] _data;
		private int _pos;
		private bool _write, _open;

		public static FileAccess Open(string path, ModeFlags flags)
		{
			var full = ProjectSettings.GlobalizePath(path);
			try
			{
				byte[] data;
				if (flags == ModeFlags.Write)
				{
					File.WriteAllBytes(full, System.Array.Empty<byte>());
					data = System.Array.Empty<byte>();
				}
				else if (!File.Exists(full)) return null;
				else data = File.ReadAllBytes(full);
				return new FileAccess { _path = full, _data = data, _write = flags != ModeFlags.Read, _open = true };
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return null; }
		}

		/// <summary>
		/// Only marks the handle closed; every store has already reached the disk, and reads keep
		/// working on the buffered bytes.
		/// </summary>
		public void Close() => _open = false;
		public ulong GetLength() => (ulong)_data.Length;

		public string GetLine()
		{
			var start = _pos;
			while (_pos < _data.Length && _data[_pos] != '\n') _pos++;
			var line = Encoding.UTF8.GetString(_data, start, _pos - start).Replace("\r", "");
			if (_pos < _data.Length) _pos++;
			return line;
		}

		public string GetAsText(bool skipCr = false)
		{
			var s = Encoding.UTF8.GetString(_data);
			return skipCr ? s.Replace("\r", "") : s;
		}

		public byte[] GetBuffer(long length)
		{
			var n = (int)Math.Max(0, Math.Min(length, _data.Length - _pos));
			var res = new byte[n];
			System.Array.Copy(_data, _pos, res, 0, n);
			_pos += n;
			return res;
		}

		public bool StoreString(string @string) => StoreBuffer(Encoding.UTF8.GetBytes(@string ?? ""));
		public bool StoreLine(string line) => StoreString((line ?? "") + "\n");

		// Writes go straight to the file.
		public bool StoreBuffer(byte[] buffer)
		{
			if (!_open || !_write) return false;
			// Writing past the end grows the buffer, and writing inside it overwrites in place: 3
			// bytes stored at position 2 of a 4-byte buffer give a 5-byte one.
			var next = new byte[Math.Max(_data.Length, _pos + buffer.Length)];
			System.Array.Copy(_data, next, _data.Length);
			System.Array.Copy(buffer, 0, next, _pos, buffer.Length);
			_data = next;
			_pos += buffer.Length;
			File.WriteAllBytes(_path, _data);
			return true;
		}
	}

	public partial class DirAccess : RefCounted
	{
		private string _dir;
		private string[] _list;
		private int _next;

		public static DirAccess Open(string path)
		{
			var full = ProjectSettings.GlobalizePath(path);
			return Directory.Exists(full) ? new DirAccess { _dir = full } : null;
		}

		public static bool DirExistsAbsolute(string path) => Directory.Exists(ProjectSettings.GlobalizePath(path));

		public static Error MakeDirAbsolute(string path)
		{
			var full = ProjectSettings.GlobalizePath(path);
			if (Directory.Exists(full)) return Error.AlreadyExists;
			Directory.CreateDirectory(full); // also makes missing parents (the repo holds no art folders)
			return Error.Ok;
		}

		public static Error RemoveAbsolute(string path)
		{
			var full = ProjectSettings.GlobalizePath(path);
			try
			{
				if (File.Exists(full)) File.Delete(full);
				else if (Directory.Exists(full)) Directory.Delete(full);
				else return Error.DoesNotExist;
				return Error.Ok;
			}
			catch (IOException) { return Error.Failed; }
		}

		private string Full(string path) => path.Contains("://") || Path.IsPathRooted(path) ? ProjectSettings.GlobalizePath(path) : Path.Combine(_dir, path);

		public Error Remove(string path) => RemoveAbsolute(Full(path));

		public string[] GetFiles() => Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
		public string[] GetDirectories() => Directory.GetDirectories(_dir).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();

		public Error ListDirBegin()
		{
			_list = GetDirectories().Concat(GetFiles()).ToArray();
			_next = 0;
			return Error.Ok;
		}
		public string GetNext()
		{
			if (_list == null || _next >= _list.Length) return "";
			return _list[_next++];
		}
		public void ListDirEnd() => _list = null;
	}

	public static partial class ResourceLoader
	{
		public enum CacheMode : long { Ignore = 0, Reuse = 1, Replace = 2, IgnoreDeep = 3 }
		public enum ThreadLoadStatus : long { InvalidResource = 0, Loaded = 3 }

		private static readonly Dictionary<string, Resource> _cache = new();

		internal static void ClearCache() { lock (_cache) _cache.Clear(); }

		private static bool IsScene(string path) => path.EndsWith(".tscn") || path.EndsWith(".scn");

		// Any path loads: a blank resource of the asked type (a PackedScene for scenes), the same one again while cached.
		public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
		{
			var type = typeof(T);
			if (type.IsAbstract || !typeof(Resource).IsAssignableFrom(type))
				type = IsScene(path) && type.IsAssignableFrom(typeof(PackedScene)) ? typeof(PackedScene)
					: Hinted(typeHint) is { } h && type.IsAssignableFrom(h) ? h : typeof(Resource);
			// Null comes back only when the chosen type does not fit T or cannot be built without
			// arguments; a missing file never gives null, unlike Godot.
			if (!type.IsAssignableTo(typeof(T)) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
			lock (_cache)
			{
				if (cacheMode != CacheMode.Ignore && cacheMode != CacheMode.IgnoreDeep && cacheMode != CacheMode.Replace
					&& _cache.TryGetValue(path, out var cached) && cached is T hit)
					return hit;
				var res = (Resource)Activator.CreateInstance(type);
				res.ResourcePath = path;
				if (cacheMode != CacheMode.Ignore && cacheMode != CacheMode.IgnoreDeep) _cache[path] = res;
				return res as T;
			}
		}

		public static Resource Load(string path, string typeHint = "", CacheMode cacheMode = CacheMode.Reuse)
		{
			var hinted = Hinted(typeHint);
			if (hinted != null && typeof(Resource).IsAssignableFrom(hinted) && !hinted.IsAbstract)
				return (Resource)typeof(ResourceLoader).GetMethods().First(m => m.Name == "Load" && m.IsGenericMethod)
					.MakeGenericMethod(hinted).Invoke(null, new object[] { path, typeHint, cacheMode });
			return IsScene(path) ? Load<PackedScene>(path, typeHint, cacheMode) : Load<Resource>(path, typeHint, cacheMode);
		}

		private static Type Hinted(string typeHint) => string.IsNullOrEmpty(typeHint) ? null : typeof(Resource).Assembly.GetType("Godot." + typeHint);

		// A path that was never requested reports an invalid resource with no progress, as the engine does.
		private static readonly HashSet<string> _requested = new();
		public static Error LoadThreadedRequest(string path, string typeHint = "", bool useSubThreads = false, CacheMode cacheMode = CacheMode.Reuse) { _requested.Add(path); return Error.Ok; }

		public static ThreadLoadStatus LoadThreadedGetStatus(string path, Collections.Array progress = null)
		{
			// A requested path is Loaded with progress 1.0 at once, even if no such file exists;
			// the type hint, sub-thread and cache arguments of the request are ignored.
			var known = _requested.Contains(path);
			if (progress != null)
			{
				if (progress.Count == 0) progress.Add(known ? 1.0 : 0.0);
				else progress[0] = known ? 1.0 : 0.0;
			}
			return known ? ThreadLoadStatus.Loaded : ThreadLoadStatus.InvalidResource;
		}

		// The game requests only scenes this way (Load.LoadScene), by path or by uid.
		// Getting it ends the request, as in the engine.
		public static Resource LoadThreadedGet(string path) { _requested.Remove(path); return path.StartsWith("uid://") ? Load<PackedScene>(path) : Load(path); }

		// The entries of a res:// folder on disk (folders end with '/'); empty where it is missing.
		public static string[] ListDirectory(string directoryPath)
		{
			var full = ProjectSettings.GlobalizePath(directoryPath);
			if (!Directory.Exists(full)) return System.Array.Empty<string>();
			return Directory.GetDirectories(full).Select(d => Path.GetFileName(d) + "/")
				.Concat(Directory.GetFiles(full).Select(Path.GetFileName)).OrderBy(x => x, StringComparer.Ordinal).ToArray();
		}
	}

	public partial class PackedScene : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }

		public enum GenEditState : long { Disabled = 0, Instance = 1, Main = 2, MainInherited = 3 }

		// stand-in only: makes the node for a scene path (the host or a test maps a scene to its root script); null = a plain Node.
		public static Func<string, Node> Factory { get; set; }

		public Node Instantiate(GenEditState editState = GenEditState.Disabled) => Instantiate<Node>(editState);

		public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class
		{
			var node = Factory?.Invoke(ResourcePath);
			if (node is not T)
			{
				var type = typeof(T);
				if (!typeof(Node).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
				node = (Node)Activator.CreateInstance(type);
			}
			if (node.Name.IsEmpty)
			{
				var name = ResourcePath ?? "";
				name = name.Substring(name.LastIndexOfAny(new[] { '/', ':' }) + 1);
				var dot = name.LastIndexOf('.');
				node.Name = dot > 0 ? name.Substring(0, dot) : name;
			}
			node.SceneFilePath = ResourcePath ?? "";
			return node as T;
		}
	}
}
