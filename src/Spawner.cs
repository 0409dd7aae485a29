/*
 * When a Player-group body enters, spawns confetti balls at random horizontal offsets around the
 * child Area3D's origin.
 */
using Godot;

public partial class Spawner : Node3D
{
	private RigidBody3D colourful;
	private const int NumBalloonSpawned = 3;

	private void _on_area_entered(Node3D body) {
		if (body.IsInGroup("Player")) {
			for (int i = 0; i < 7; i++){
				Area3D balloonSpawner = GetNode<Area3D>("Area3D");
				Vector3 offsetDirection = new Vector3((float)GD.RandRange(-3,3), 0, (float)GD.RandRange(-3,3));
				// Speed may be negative, which flips the direction. For example, direction
				// (2,0,-2) normalizes to about (0.71,0,-0.71), and a speed of -2 gives
				// (-1.41,0,1.41).
				float speed = (float)GD.RandRange(-3,3);
				offsetDirection = offsetDirection.Normalized();
				offsetDirection.X *= speed;
				offsetDirection.Z *= speed;
				colourful = GD.Load<PackedScene>("res://Scenes/objects/confettiball.tscn").Instantiate<RigidBody3D>();
				AddChild(colourful);
				colourful.GlobalPosition = balloonSpawner.GlobalTransform.Origin + offsetDirection;
			}
		}
	}
}
