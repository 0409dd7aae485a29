// Stand-in for Godot's C# API (GodotSharp): CanvasItem, Node2D and the UI controls (state only, nothing is drawn). Own code, written from the game's callers.
using System;
using System.Collections.Generic;

namespace Godot
{
	public enum Key : long { None = 0 }

	public class CanvasItem : Node
	{
		public Color Modulate { get; set; } = new Color(1, 1, 1, 1);
		public Material Material { get; set; }
		public bool Visible { get; set; } = true;

		/// <summary>
		/// Always returns the zero vector in this stub, whereas Godot returns the current mouse
		/// position in canvas coordinates.
		/// </summary>
		public Vector2 GetGlobalMousePosition() => default;
		/// <summary>
		/// Does nothing in this stub, so _Draw is never called, whereas in Godot this schedules a
		/// _Draw call.
		/// </summary>
		public void QueueRedraw() { }
		public virtual void _Draw() { }

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { }
	}

	public class Node2D : CanvasItem
	{
		private Vector2 _scale = new Vector2(1, 1);
		private Node2D Parent2D => GetParent() as Node2D;

		// Declared global first, local last: whatever copies the properties in order (Node.Duplicate) ends with the local values.
		public Vector2 GlobalScale
		{
			// Scale and position compose through parents without rotation or skew, because this
			// stub has no 2D rotation. In Godot, a rotated parent also turns the child's global
			// position and scale.
			get => Parent2D == null ? _scale : Parent2D.GlobalScale * _scale;
			set { Vector2 p = Parent2D == null ? new Vector2(1, 1) : Parent2D.GlobalScale; _scale = new Vector2(value.X / p.X, value.Y / p.Y); }
		}

		public Vector2 GlobalPosition
		{
			get => Parent2D == null ? Position : Parent2D.GlobalPosition + Parent2D.GlobalScale * Position;
			set
			{
				Node2D p = Parent2D;
				if (p == null) { Position = value; return; }
				Vector2 d = value - p.GlobalPosition, s = p.GlobalScale;
				Position = new Vector2(d.X / s.X, d.Y / s.Y);
			}
		}

		public Vector2 Position { get; set; }

		public new class MethodName : CanvasItem.MethodName { }
		public new class PropertyName : CanvasItem.PropertyName { }
		public new class SignalName : CanvasItem.SignalName { }
	}

	public class Sprite2D : Node2D
	{
		public Texture2D Texture { get; set; }

		public new class MethodName : Node2D.MethodName { }
		public new class PropertyName : Node2D.PropertyName { }
		public new class SignalName : Node2D.SignalName { }
	}

	public class TouchScreenButton : Node2D
	{
		public Texture2D TextureNormal { get; set; }

		public event Action Released { add => Connect(SignalName.Released, new Callable(value)); remove => Disconnect(SignalName.Released, new Callable(value)); }

		public new class MethodName : Node2D.MethodName { }
		public new class PropertyName : Node2D.PropertyName { }
		public new class SignalName : Node2D.SignalName { public static readonly StringName Released = "released"; }
	}

	public class CanvasLayer : Node
	{
		public bool Visible { get; set; } = true;

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { }
	}

	public class Control : CanvasItem
	{
		public enum CursorShape : long { PointingHand = 2 }
		public delegate void GuiInputEventHandler(InputEvent @event);
		private static Control _focused;

		public CursorShape MouseDefaultCursorShape { get; set; }
		public Vector2 CustomMinimumSize { get; set; }
		public Vector2 PivotOffset { get; set; }
		public Vector2 Position { get; set; }
		public Vector2 Scale { get; set; } = new Vector2(1, 1);
		public Vector2 Size { get; set; }

		public event Action MouseEntered { add => Connect(SignalName.MouseEntered, new Callable(value)); remove => Disconnect(SignalName.MouseEntered, new Callable(value)); }
		public event GuiInputEventHandler GuiInput { add => Connect(SignalName.GuiInput, new Callable(value)); remove => Disconnect(SignalName.GuiInput, new Callable(value)); }

		public bool HasFocus() => _focused == this;
		/// <summary>
		/// Focus is one static field for every control in this stub, and the node need not be in
		/// the tree. Godot keeps focus per viewport and refuses to grab it outside the tree or with
		/// focus mode None.
		/// </summary>
		public void GrabFocus() => _focused = this;
		public void ReleaseFocus() { if (_focused == this) _focused = null; }

		public new class MethodName : CanvasItem.MethodName { }
		public new class PropertyName : CanvasItem.PropertyName { }
		public new class SignalName : CanvasItem.SignalName
		{
			public static readonly StringName MouseEntered = "mouse_entered";
			public static readonly StringName GuiInput = "gui_input";
		}
	}

	public class BaseButton : Control
	{
		public bool ButtonPressed { get; set; }
		public bool Disabled { get; set; }

		public event Action Pressed { add => Connect(SignalName.Pressed, new Callable(value)); remove => Disconnect(SignalName.Pressed, new Callable(value)); }

		/// <summary>
		/// In this stub, setting ButtonPressed never emits anything, so this is the same as the
		/// setter; in Godot, the setter on a toggle button emits toggled.
		/// </summary>
		public void SetPressedNoSignal(bool pressed) => ButtonPressed = pressed;

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { public static readonly StringName Pressed = "pressed"; }
	}

	public class Button : BaseButton
	{
		public string Text { get; set; } = "";

		public new class MethodName : BaseButton.MethodName { }
		public new class PropertyName : BaseButton.PropertyName { }
		public new class SignalName : BaseButton.SignalName { }
	}

	public class CheckBox : Button
	{
		public new class MethodName : Button.MethodName { }
		public new class PropertyName : Button.PropertyName { }
		public new class SignalName : Button.SignalName { }
	}

	public class CheckButton : Button
	{
		public new class MethodName : Button.MethodName { }
		public new class PropertyName : Button.PropertyName { }
		public new class SignalName : Button.SignalName { }
	}

	public class OptionButton : Button
	{
		public int Selected { get; set; } = -1;

		public new class MethodName : Button.MethodName { }
		public new class PropertyName : Button.PropertyName { }
		public new class SignalName : Button.SignalName { }
	}

	public class TextureButton : BaseButton
	{
		public enum StretchModeEnum : long { Scale = 0 }
		public Texture2D TextureNormal { get; set; }
		public StretchModeEnum StretchMode { get; set; }
		public bool IgnoreTextureSize { get; set; }

		public new class MethodName : BaseButton.MethodName { }
		public new class PropertyName : BaseButton.PropertyName { }
		public new class SignalName : BaseButton.SignalName { }
	}

	public class Popup : Window
	{
		public new class MethodName : Window.MethodName { }
		public new class PropertyName : Window.PropertyName { }
		public new class SignalName : Window.SignalName { }
	}

	public class PopupMenu : Popup
	{
		public delegate void IndexPressedEventHandler(long index);
		private readonly List<string> _items = new();

		public event IndexPressedEventHandler IndexPressed { add => Connect(SignalName.IndexPressed, new Callable(value)); remove => Disconnect(SignalName.IndexPressed, new Callable(value)); }

		/// <summary>
		/// Only the label is kept: id and accel are ignored, and IndexPressed is never emitted by
		/// this stub.
		/// </summary>
		public void AddItem(string label, int id = -1, Key accel = Key.None) => _items.Add(label);

		public new class MethodName : Popup.MethodName { }
		public new class PropertyName : Popup.PropertyName { }
		public new class SignalName : Popup.SignalName { public static readonly StringName IndexPressed = "index_pressed"; }
	}

	public class AcceptDialog : Window
	{
		public new class MethodName : Window.MethodName { }
		public new class PropertyName : Window.PropertyName { }
		public new class SignalName : Window.SignalName { }
	}

	public class ConfirmationDialog : AcceptDialog
	{
		public new class MethodName : AcceptDialog.MethodName { }
		public new class PropertyName : AcceptDialog.PropertyName { }
		public new class SignalName : AcceptDialog.SignalName { }
	}

	public class FileDialog : ConfirmationDialog
	{
		public new class MethodName : ConfirmationDialog.MethodName { }
		public new class PropertyName : ConfirmationDialog.PropertyName { }
		public new class SignalName : ConfirmationDialog.SignalName { }
	}

	public class Label : Control
	{
		public string Text { get; set; } = "";
		/// <summary>
		/// Counts only explicit newlines, so "a\nb" gives 2; Godot also counts lines produced by
		/// autowrap.
		/// </summary>
		public int GetLineCount() => (Text ?? "").Split('\n').Length;

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class RichTextLabel : Control
	{
		public string Text { get; set; } = "";
		public int VisibleCharacters { get; set; } = -1;
		public int GetLineCount() => (Text ?? "").Split('\n').Length;

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class LineEdit : Control
	{
		public string Text { get; set; } = "";
		public bool KeepEditingOnTextSubmit { get; set; }
		public void Edit() => GrabFocus();

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class Range : Control
	{
		/// <summary>
		/// Not clamped in this stub, whereas Godot clamps Value to MinValue and MaxValue, which
		/// default to 0 and 100.
		/// </summary>
		public double Value { get; set; }

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class ProgressBar : Range
	{
		public new class MethodName : Range.MethodName { }
		public new class PropertyName : Range.PropertyName { }
		public new class SignalName : Range.SignalName { }
	}

	public class TextureProgressBar : Range
	{
		public new class MethodName : Range.MethodName { }
		public new class PropertyName : Range.PropertyName { }
		public new class SignalName : Range.SignalName { }
	}

	public class Slider : Range
	{
		public new class MethodName : Range.MethodName { }
		public new class PropertyName : Range.PropertyName { }
		public new class SignalName : Range.SignalName { }
	}

	public class HSlider : Slider
	{
		public new class MethodName : Slider.MethodName { }
		public new class PropertyName : Slider.PropertyName { }
		public new class SignalName : Slider.SignalName { }
	}

	public class TextureRect : Control
	{
		public Texture2D Texture { get; set; }

		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class NinePatchRect : Control
	{
		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class ColorRect : Control
	{
		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class Container : Control
	{
		public new class MethodName : Control.MethodName { }
		public new class PropertyName : Control.PropertyName { }
		public new class SignalName : Control.SignalName { }
	}

	public class BoxContainer : Container
	{
		public new class MethodName : Container.MethodName { }
		public new class PropertyName : Container.PropertyName { }
		public new class SignalName : Container.SignalName { }
	}

	public class VBoxContainer : BoxContainer
	{
		public new class MethodName : BoxContainer.MethodName { }
		public new class PropertyName : BoxContainer.PropertyName { }
		public new class SignalName : BoxContainer.SignalName { }
	}

	public class HBoxContainer : BoxContainer
	{
		public new class MethodName : BoxContainer.MethodName { }
		public new class PropertyName : BoxContainer.PropertyName { }
		public new class SignalName : BoxContainer.SignalName { }
	}

	public class GridContainer : Container
	{
		public new class MethodName : Container.MethodName { }
		public new class PropertyName : Container.PropertyName { }
		public new class SignalName : Container.SignalName { }
	}
}
