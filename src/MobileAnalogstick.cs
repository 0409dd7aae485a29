/*
 * Draws an on-screen analog stick and turns screen drags near it into a normalized direction
 * signal. _Draw attaches the border sprite and the center touch button on first draw. _Input
 * tracks one finger index in outgoing_drag, moving the button under that finger and clamping it to
 * AnalogSize. Releasing that finger clears the index and emits zero, after which _Process eases
 * the button back to center.
 */
using Godot;
using System;


public partial class MobileAnalogstick : Node2D
{
	[Signal] public delegate void AnalogChangeEventHandler(Vector2 move);
	[Signal] public delegate void AnalogReleasedEventHandler();
	[Export] private Texture2D Border, Center;
	private Sprite2D joystick = new Sprite2D();
	private TouchScreenButton touch = new TouchScreenButton();
	[Export] private Vector2 Radius = new Vector2(32, 32);
	/// <summary>
	/// Finger index being followed, or -1 when no drag is active; _Process only recenters while it
	/// is -1.
	/// </summary>
	private sbyte outgoing_drag = -1;
	private byte return_vel = 10;
	private byte threshhold = 10;
	
	private const byte AnalogSize = 64;

	public override void _Draw()
	{
		if(GetChildCount() == 0){AddChild(joystick);}
		if(joystick.GetChildCount() == 0){joystick.AddChild(touch);}
		joystick.Texture = Border;
		touch.TextureNormal = Center;
	}
	
	public override void _Ready(){
		touch.Released += OnTouchReleased;
	}
    public override void _Process(double delta)
    {
		if(outgoing_drag == -1){
			// A touch.Position of -Radius puts the button's center on the stick's origin, so move
			// is the remaining offset; with return_vel 10 at 60 fps each frame closes about a
			// sixth of it.
			Vector2 move = Vector2.Zero - Radius - touch.Position;
			touch.Position += move * return_vel * (float)delta;
		}
	}
    public override void _Input(InputEvent @event)
    {
		if(@event is InputEventScreenDrag || (@event is InputEventScreenTouch && @event.IsPressed())){
			if(@event is not InputEventScreenDrag d){return;}
			// A drag counts if it is within the scaled radius, or is the tracked finger even after
			// leaving that radius.
			if((d.Position-GlobalPosition).Length() <= AnalogSize*GlobalScale.X || d.Index == outgoing_drag){
				touch.GlobalPosition = d.Position - Radius*GlobalScale;

				if(GetButtonPos().Length() > AnalogSize){
					// Clamps the center to the rim: a center of (128,0) becomes (64,0) after
					// subtracting Radius back out.
					touch.Position = GetButtonPos().Normalized()*AnalogSize - Radius;
				}

				outgoing_drag = (sbyte)d.Index;
				EmitSignal(SignalName.AnalogChange, GetButtonPos().Normalized());
			}
		}

		if(@event is InputEventScreenTouch && !@event.IsPressed() && (@event as InputEventScreenTouch).Index == outgoing_drag){
			outgoing_drag = -1;
			EmitSignal(SignalName.AnalogChange, Vector2.Zero);
		}
	}

	private void OnTouchReleased(){
		EmitSignal(SignalName.AnalogReleased);
	}

	Vector2 GetButtonPos(){
		return touch.Position+Radius;
	}
}
