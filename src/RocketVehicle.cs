/*
 * A player-controlled flying vehicle. While mounted, InputProcess maps the move axes to X/Z and
 * up/down to Y, and the meow action fires a missile into the current scene. _Ready loads the
 * missile scene and both sound nodes that these methods use.
 */
using Godot;

public partial class RocketVehicle : Vehicle
{
	private PackedScene missile;
	
	
	private AudioStreamPlayer3D thrustersfx;
	private AudioStreamPlayer3D missilesfx;

	public override Vector3 InputProcess()
	{
		Vector3 d = Vector3.Zero;
		if(mounted){
			d.X = Input.GetAxis("move_left", "move_right");
			d.Z = Input.GetAxis("move_forward", "move_back");
			d.Y = Input.GetAxis("down", "up");
		}
		
		// Thruster sound follows isMoving rather than raw input, starting when movement begins and
		// stopping when it ends.
		if(!thrustersfx.Playing & isMoving()){
			thrustersfx.Play();
		} else if(thrustersfx.Playing && !isMoving()){
			thrustersfx.Stop();
		}
	
				return d;
	}
	
	
		public override void _UnhandledInput(InputEvent @event)
	{
		if (mounted && @event.IsActionPressed("meow"))
		{
			fire();
		}
	}
		
	
	void fire(){
		missilesfx.Play();
		var loadMissile = missile.Instantiate<missile>();
		var scene = GetTree().CurrentScene;
		// The missile copies the model's transform, so it spawns where the model is and faces the
		// same way.
		loadMissile.GlobalTransform = model.GlobalTransform;
		scene.AddChild(loadMissile);
		
	}
	public override void _Ready()
	{
		base._Ready();	
		missile = ResourceLoader.Load<PackedScene>("uid://cb06tw272gxqo");
		thrustersfx = GetNode<AudioStreamPlayer3D>("thruster2");
		missilesfx = GetNode<AudioStreamPlayer3D>("missile2");
	}


}
