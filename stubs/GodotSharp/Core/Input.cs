// Stand-in for Godot's C# API (GodotSharp): Input (actions and their edges) and the InputEvent types. Own code, written from the game's callers.
using System;
using System.Collections.Generic;


namespace Godot
{
	public enum MouseButton : long { Left = 1 }

	public static partial class Input
	{
		public enum MouseModeEnum : long { Visible = 0, Captured = 2, ConfinedHidden = 4 }

		public static MouseModeEnum MouseMode { get; set; }

		private static readonly Dictionary<string, float> _pressed = new();
		private static readonly HashSet<string> _justPressed = new(), _justReleased = new();

		public static void ActionPress(StringName action, float strength = 1)
		{
			lock (_pressed)
			{
				if (!_pressed.ContainsKey(action)) _justPressed.Add(action);
				_pressed[action] = strength;
			}
		}

		public static void ActionRelease(StringName action)
		{
			lock (_pressed)
				if (_pressed.Remove(action)) _justReleased.Add(action);
		}

		public static bool IsActionPressed(StringName action, bool exactMatch = false) { lock (_pressed) return _pressed.ContainsKey(action); }
		public static bool IsActionJustPressed(StringName action, bool exactMatch = false) { lock (_pressed) return _justPressed.Contains(action); }
		public static bool IsActionJustReleased(StringName action, bool exactMatch = false) { lock (_pressed) return _justReleased.Contains(action); }
		public static float GetActionStrength(StringName action, bool exactMatch = false) { lock (_pressed) return _pressed.TryGetValue(action, out var s) ? s : 0; }

		public static float GetAxis(StringName negativeAction, StringName positiveAction) => GetActionStrength(positiveAction) - GetActionStrength(negativeAction);

		public static Vector2 GetVector(StringName negativeX, StringName positiveX, StringName negativeY, StringName positiveY, float deadzone = -1)
		{
			float x = GetAxis(negativeX, positiveX), y = GetAxis(negativeY, positiveY);
			float dz = deadzone < 0 ? 0.5f : deadzone;
			float len = MathF.Sqrt(x * x + y * y);
			if (len <= dz || len == 0) return new Vector2(0, 0);
			float scale = MathF.Min(1, (len - dz) / (1 - dz)) / len;
			return new Vector2(x * scale, y * scale);
		}

		public static Collections.Array<int> GetConnectedJoypads() => new Collections.Array<int>();

		// Feeds an event to the tree: _Input, then _UnhandledInput, last node first; an InputEventAction presses/releases its action.
		public static void ParseInputEvent(InputEvent @event)
		{
			if (@event is InputEventAction a)
			{
				if (a.Pressed) ActionPress(a.Action); else ActionRelease(a.Action);
			}
			var tree = SceneTree.Instance;
			if (tree == null) return;
			var nodes = new List<Node>();
			tree.Root.Collect(nodes);
			nodes.Reverse();
			foreach (var n in nodes)
				if (!n._freed && n._tree == tree && n.CanProcessNow(tree.Paused)) SceneTree.Guard(() => n._Input(@event));
			foreach (var n in nodes)
				if (!n._freed && n._tree == tree && n.CanProcessNow(tree.Paused)) SceneTree.Guard(() => n._UnhandledInput(@event));
		}

		// End of a frame: the just-pressed/just-released edges are over.
		internal static void EndFrame()
		{
			lock (_pressed) { _justPressed.Clear(); _justReleased.Clear(); }
		}

		// stand-in only: releases every action and clears the edges (a fresh start for tests).
		public static void Reset()
		{
			lock (_pressed) { _pressed.Clear(); _justPressed.Clear(); _justReleased.Clear(); }
			MouseMode = MouseModeEnum.Visible;
		}
	}

	public partial class InputEvent : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }

		public virtual bool IsPressed() => false;
		public virtual bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => false;
	}

	public partial class InputEventAction : InputEvent
	{
		public StringName Action { get; set; } = "";
		public bool Pressed { get; set; }
		public override bool IsPressed() => Pressed;
		public override bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => Pressed && Action == action;
	}

	public partial class InputEventMouseButton : InputEvent
	{
		public MouseButton ButtonIndex { get; set; }
		public bool Pressed { get; set; }
		public override bool IsPressed() => Pressed;
	}

	public partial class InputEventMouseMotion : InputEvent
	{
		public Vector2 Relative { get; set; }
	}

	public partial class InputEventScreenTouch : InputEvent
	{
		public int Index { get; set; }
		public bool Pressed { get; set; }
		public override bool IsPressed() => Pressed;
	}

	public partial class InputEventScreenDrag : InputEvent
	{
		public int Index { get; set; }
		public Vector2 Position { get; set; }
		public Vector2 Relative { get; set; }
	}
}
