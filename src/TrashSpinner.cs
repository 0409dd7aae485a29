/*
 * Spins a mesh and runs a 0.1-second timer chain that spawns a missile at speed 4 with a random
 * orientation into the current scene and plays a sound each time; the spinner frees itself after
 * 30 seconds.
 */
using Godot;

public partial class TrashSpinner : MeshInstance3D
{
	PackedScene funnymissile;

	public override void _Ready()
	{
		base._Ready();
		funnymissile = ResourceLoader.Load<PackedScene>("uid://bv3hwybidubu8");

		GetTree().CreateTimer(0.1f, processAlways: false).Timeout += CreateFunny;

		GetTree().CreateTimer(30, processAlways: false).Timeout += QueueFree;
	}

	public override void _PhysicsProcess(double delta)
	{
		RotateY((float)delta * 3f);
	}

	private void CreateFunny()
	{
		missile small = funnymissile.Instantiate<missile>();

		// GlobalPosition is used because the missile is parented to the current scene, not to this
		// spinner.
		small.Position = GlobalPosition;
		small.speed = 4;
		small.RotationDegrees = new Vector3(GD.RandRange(-180, 0), GD.RandRange(-180, 180), GD.RandRange(-180, 0));
		AudioStreamPlayer3D stream = new()
		{
			Stream = ResourceLoader.Load<AudioStream>("uid://ckt5xugsiod4t"),
			VolumeDb = 4,
		};
		AddChild(stream);
		stream.Finished += stream.QueueFree;

		stream.Play();


		GetTree().CurrentScene.AddChild(small);
		GetTree().CreateTimer(0.1f, processAlways: false).Timeout += CreateFunny;
	}
}
