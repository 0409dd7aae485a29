// Stand-in for Godot's C# API (GodotSharp): Node (the tree, paths, groups, lifecycle), Viewport and Window. Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Godot.Collections;

namespace Godot
{
	public partial class Node : GodotObject
	{
		public new class MethodName : GodotObject.MethodName
		{
			public static readonly StringName QueueFree = "queue_free";
			public static readonly StringName AddChild = "add_child";
		}
		public new class PropertyName : GodotObject.PropertyName
		{
			public static readonly StringName Name = "name";
			public static readonly StringName ProcessMode = "process_mode";
		}
		public new class SignalName : GodotObject.SignalName
		{
		}

		public enum ProcessModeEnum : long { Inherit = 0, Pausable = 1, WhenPaused = 2, Always = 3, Disabled = 4 }
		public enum InternalMode : long { Disabled = 0, Front = 1, Back = 2 }
		public enum DuplicateFlags : long { Groups = 2 }

		public const long NotificationWMGoBackRequest = 1007;

		internal Node _parent;
		internal readonly List<Node> _children = new();
		private StringName _name;
		private readonly List<string> _groups = new();
		internal SceneTree _tree;
		private bool _readyDone, _queuedFree, _processing = true;
		internal bool _autoCreated; // made by GetNode where the unwritten scene would have held it

		public StringName Name { get => _name ?? ""; set => _name = value; }
		public string SceneFilePath { get; set; } = "";
		public ProcessModeEnum ProcessMode { get; set; }

		// ---- overridables ----
		public virtual void _EnterTree() { }
		public virtual void _ExitTree() { }
		public virtual void _Ready() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _Input(InputEvent @event) { }
		public virtual void _UnhandledInput(InputEvent @event) { }

		// ---- tree ----
		public SceneTree GetTree() => _tree;
		public bool IsInsideTree() => _tree != null;
		public Node GetParent() => _parent;
		public T GetParent<T>() where T : class => (T)(object)_parent;
		public Array<Node> GetChildren(bool includeInternal = false) => new Array<Node>(_children);
		public int GetChildCount(bool includeInternal = false) => _children.Count;
		public Node GetChild(int idx, bool includeInternal = false) => _children[idx < 0 ? _children.Count + idx : idx];
		public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx);
		public int GetIndex(bool includeInternal = false) => _parent?._children.IndexOf(this) ?? -1;

		/// <summary>
		/// forceReadableName and the internal mode are ignored, so every child joins the end of the
		/// ordinary children; Godot keeps internal children apart.
		/// </summary>
		public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled) => Insert(node, _children.Count);

		public void AddSibling(Node sibling, bool forceReadableName = false) => _parent?.Insert(sibling, GetIndex() + 1);

		private void Insert(Node node, int index)
		{
			if (node == null || node._freed) return;
			if (node._parent != null) { GD.PrintErr($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'."); return; }
			var baseName = node._name == null || node._name.IsEmpty ? node.GetType().Name : node._name.ToString();
			var name = baseName;
			// A nameless or clashing node gets its base name with 2, 3 and so on appended,
			// whatever forceReadableName says; Godot uses that numbered form only when
			// forceReadableName is true and otherwise makes an @-marked name.
			for (int n = 2; _children.Any(c => c.Name == name); n++) name = baseName + n;
			node._name = name;
			node._parent = this;
			_children.Insert(Math.Min(index, _children.Count), node);
			if (_tree != null)
			{
				node.EnterTree(_tree);
				node.ReadyTree();
			}
		}

		public void RemoveChild(Node node)
		{
			// A node that is not a child is ignored silently; Godot prints an error.
			if (node == null || node._parent != this) return;
			if (node._tree != null) node.ExitTree();
			_children.Remove(node);
			node._parent = null;
		}

		internal void EnterTree(SceneTree tree)
		{
			_tree = tree;
			SceneTree.Guard(_EnterTree);
			foreach (var c in _children.ToArray())
				if (c._parent == this && c._tree == null) c.EnterTree(tree);
		}

		internal void ReadyTree()
		{
			foreach (var c in _children.ToArray())
				if (c._parent == this && c._tree != null) c.ReadyTree();
			if (_readyDone || _tree == null) return;
			_readyDone = true;
			SceneTree.Guard(_Ready);
		}

		internal void ExitTree()
		{
			for (int i = _children.Count - 1; i >= 0; i--)
				if (i < _children.Count && _children[i]._tree != null) _children[i].ExitTree();
			SceneTree.Guard(_ExitTree);
			_tree = null;
		}

		public void QueueFree()
		{
			if (_freed || _queuedFree) return;
			var tree = _tree ?? SceneTree.Instance;
			if (tree == null) { Free(); return; }
			_queuedFree = true;
			tree.QueueDelete(this);
		}
		public bool IsQueuedForDeletion() => _queuedFree;

		internal override void OnFree()
		{
			if (_freed) return;
			_parent?.RemoveChild(this);
			foreach (var c in _children.ToArray()) c.OnFree();
			_children.Clear();
			base.OnFree();
		}

		internal virtual void ProcessInternal(double delta, bool physics) { }

		// ---- processing ----
		public void SetProcess(bool enable) => _processing = enable;
		internal bool ProcessEnabled => _processing;

		internal bool CanProcessNow(bool paused)
		{
			var n = this;
			while (n != null && n.ProcessMode == ProcessModeEnum.Inherit) n = n._parent;
			return (n?.ProcessMode ?? ProcessModeEnum.Pausable) switch
			{
				ProcessModeEnum.Pausable => !paused,
				ProcessModeEnum.WhenPaused => paused,
				ProcessModeEnum.Always => true,
				_ => false
			};
		}

		// This node and all below it, in tree order.
		internal void Collect(List<Node> into)
		{
			into.Add(this);
			foreach (var c in _children) c.Collect(into);
		}

		// ---- groups ----
		public void AddToGroup(StringName group, bool persistent = false) { if (!_groups.Contains(group)) _groups.Add(group); }
		public bool IsInGroup(StringName group) => _groups.Contains(group);
		public Array<StringName> GetGroups() => new Array<StringName>(_groups.Select(g => (StringName)g));

		/// <summary>
		/// Parents are walked even outside the tree, so a detached subtree still finds a Viewport
		/// or Window here; Godot answers only for nodes inside the tree.
		/// </summary>
		public Viewport GetViewport()
		{
			for (var n = this; n != null; n = n._parent) if (n is Viewport v) return v;
			return null;
		}
		public Window GetWindow()
		{
			for (var n = this; n != null; n = n._parent) if (n is Window w) return w;
			return null;
		}

		// ---- paths ----
		public Node GetNode(NodePath path) => Resolve(path, typeof(Node));
		public T GetNode<T>(NodePath path) where T : class => (T)(object)Resolve(path, typeof(T));
		public Node GetNodeOrNull(NodePath path) => Resolve(path, null);
		public T GetNodeOrNull<T>(NodePath path) where T : class => Resolve(path, null) as T;

		// Walks the path; with a type given, what is missing is made there (plain Nodes on the way, the type at the end).
		private Node Resolve(string path, Type make)
		{
			if (string.IsNullOrEmpty(path)) return null;
			var parts = path.Split('/');
			Node cur = this;
			int i = 0;
			if (path.StartsWith("/"))
			{
				cur = _tree?.Root ?? SceneTree.Instance?.Root;
				if (cur == null) { cur = this; while (cur._parent != null) cur = cur._parent; }
				i = parts.Length > 1 && parts[1] == cur.Name ? 2 : 1;
			}
			for (; i < parts.Length; i++)
			{
				var p = parts[i];
				if (p == "" || p == ".") continue;
				if (p == "..") { cur = cur._parent; if (cur == null) return null; continue; }
				bool unique = p.StartsWith("%");
				var name = unique ? p.Substring(1) : p;
				var next = unique ? cur.FindUnique(name) : cur._children.FirstOrDefault(c => c.Name == name);
				bool last = i == parts.Length - 1;
				var want = last ? make : typeof(Node);
				if (make != null && want != null && (next == null || (next._autoCreated && !want.IsInstanceOfType(next))))
				{
					if (want.IsAbstract || want.IsInterface || !typeof(Node).IsAssignableFrom(want) || want.GetConstructor(Type.EmptyTypes) == null) return next;
					var made = (Node)Activator.CreateInstance(want);
					made._name = name;
					made._autoCreated = true;
					var holder = next?._parent ?? cur;
					int at = next?.GetIndex() ?? holder._children.Count;
					if (next != null)
					{
						var kids = next._children.ToArray();
						foreach (var k in kids) next.RemoveChild(k);
						foreach (var k in kids) made.AddChild(k);
						next.Free();
					}
					holder.Insert(made, at);
					next = made;
				}
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		// %Name: this node's subtree, then the subtree of the scene it belongs to.
		private Node FindUnique(string name)
		{
			// Any node with that name matches; Godot matches only nodes marked unique under the
			// same owner.
			var found = FindByName(this, name);
			if (found != null) return found;
			var top = this;
			while (top._parent != null && !(top._parent is Window)) top = top._parent;
			return top == this ? null : FindByName(top, name);
		}

		private static Node FindByName(Node from, string name)
		{
			var queue = new Queue<Node>(from._children);
			while (queue.Count > 0)
			{
				var n = queue.Dequeue();
				if (n.Name == name) return n;
				foreach (var c in n._children) queue.Enqueue(c);
			}
			return null;
		}

		/// <summary>
		/// owned is never tested, so unowned nodes match too; Godot skips them by default.
		/// </summary>
		public Node FindChild(string pattern, bool recursive = true, bool owned = true)
		{
			var re = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");
			foreach (var c in _children)
				if (re.IsMatch(c.Name)) return c;
			if (recursive)
				foreach (var c in _children)
					if (c.FindChild(pattern, true, owned) is { } f) return f;
			return null;
		}

		// A new instance of the same type with its name, groups, engine and exported properties, and copies of its children.
		public Node Duplicate(int flags = 15)
		{
			var n = (Node)Activator.CreateInstance(GetType());
			n._name = _name;
			n.SceneFilePath = SceneFilePath;
			n.ProcessMode = ProcessMode;
			if ((flags & (int)DuplicateFlags.Groups) != 0) n._groups.AddRange(_groups);
			for (var t = GetType(); t != null && t != typeof(Node); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Node).Assembly;
				foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0) continue;
					if (!engine && p.GetCustomAttribute<ExportAttribute>() == null) continue;
					if (engine && (p.GetMethod?.IsPublic != true || p.SetMethod?.IsPublic != true)) continue;
					try { p.SetValue(n, p.GetValue(this)); } catch (Exception) { }
				}
				if (!engine)
					foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
						if (f.GetCustomAttribute<ExportAttribute>() != null) f.SetValue(n, f.GetValue(this));
			}
			foreach (var c in _children) n.AddChild(c.Duplicate(flags));
			return n;
		}
	}

	public partial class Viewport : Node
	{
		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName SizeChanged = "size_changed"; }

		public enum DebugDrawEnum : long { Disabled = 0, Unshaded = 1 }

		public DebugDrawEnum DebugDraw { get; set; }
		public bool OwnWorld3D { get; set; }
		public bool TransparentBg { get; set; }
		public bool UseXR { get; set; }
		public float Scaling3DScale { get; set; } = 1;

		public event Action SizeChanged
		{
			add => Connect(SignalName.SizeChanged, new Callable(value));
			remove => Disconnect(SignalName.SizeChanged, new Callable(value));
		}

		private ViewportTexture _texture;
		public ViewportTexture GetTexture() => _texture ??= new ViewportTexture();
	}

	public partial class Window : Viewport
	{
		public new class MethodName : Viewport.MethodName { }
		public new class PropertyName : Viewport.PropertyName { }
		public new class SignalName : Viewport.SignalName { }

		private Vector2I _size = new Vector2I(1152, 648);
		public Vector2I Position { get; set; }
		public Vector2I Size
		{
			get => _size;
			set { if (_size == value) return; _size = value; EmitSignal(SignalName.SizeChanged); }
		}
		public bool Visible { get; set; } = true;

		public void Popup(Rect2I? rect = null)
		{
			if (rect is Rect2I r) { Position = r.Position; Size = r.Size; }
			Visible = true;
		}
	}
}
