// Stand-in for Godot's C# API (GodotSharp): Input (actions and their edges) and the InputEvent types. Own code, written from the game's callers.
using System;
using System.Collections.Generic;


namespace Godot
{
	public enum MouseButton : long { None = 0, Left = 1, Right = 2, Middle = 3, WheelUp = 4, WheelDown = 5, WheelLeft = 6, WheelRight = 7, Xbutton1 = 8, Xbutton2 = 9 }

	public static partial class Input
	{
		public enum MouseModeEnum : long { Visible = 0, Hidden = 1, Captured = 2, Confined = 3, ConfinedHidden = 4 }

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
		public static float GetActionRawStrength(StringName action, bool exactMatch = false) => GetActionStrength(action, exactMatch);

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
				if (a.Pressed) ActionPress(a.Action, a.Strength); else ActionRelease(a.Action);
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

		public int Device { get; set; }
		public virtual bool IsPressed() => false;
		public virtual bool IsAction(StringName action, bool exactMatch = false) => false;
		public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => IsAction(action) && IsPressed();
		public bool IsActionReleased(StringName action, bool exactMatch = false) => IsAction(action) && !IsPressed();
	}

	public partial class InputEventAction : InputEvent
	{
		public StringName Action { get; set; } = "";
		public bool Pressed { get; set; }
		public float Strength { get; set; } = 1;
		public override bool IsPressed() => Pressed;
		public override bool IsAction(StringName action, bool exactMatch = false) => Action == action;
	}

	public partial class InputEventFromWindow : InputEvent
	{
		public long WindowId { get; set; }
	}

	public partial class InputEventWithModifiers : InputEventFromWindow
	{
		public bool ShiftPressed { get; set; }
		public bool CtrlPressed { get; set; }
		public bool AltPressed { get; set; }
	}

	public partial class InputEventMouse : InputEventWithModifiers
	{
		public Vector2 Position { get; set; }
		public Vector2 GlobalPosition { get; set; }
	}

	public partial class InputEventMouseButton : InputEventMouse
	{
		public MouseButton ButtonIndex { get; set; }
		public bool Pressed { get; set; }
		public bool DoubleClick { get; set; }
		public override bool IsPressed() => Pressed;
	}

	public partial class InputEventMouseMotion : InputEventMouse
	{
		public Vector2 Relative { get; set; }
		public Vector2 Velocity { get; set; }
	}

	public partial class InputEventScreenTouch : InputEventFromWindow
	{
		public int Index { get; set; }
		public Vector2 Position { get; set; }
		public bool Pressed { get; set; }
		public override bool IsPressed() => Pressed;
	}

	public partial class InputEventScreenDrag : InputEventFromWindow
	{
		public int Index { get; set; }
		public Vector2 Position { get; set; }
		public Vector2 Relative { get; set; }
		public Vector2 Velocity { get; set; }
	}
}
