using Godot;

public partial class SKKey : Area3D
{
	[Signal]
	public delegate void CollectedEventHandler();
	[Export] AudioManager.Ids SoundToPlay = AudioManager.Ids.col;

	//this area has collided with a physicsbody; hopefully, just the player characterbody
	private void _on_body_entered(Node3D body)
	{
		//check if it's visible, and if it's a player
		if (Visible && body.IsInGroup("Player"))
		{
			//emit the collected signal and remove this item from play
			EmitSignal(SignalName.Collected);
			// Hiding leaves collision active, so the Visible check is what stops later touches
			// from emitting again.
			Visible = false;
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		// Ignores delta: 3 degrees per physics tick, one full turn every 120 ticks.
		RotateY(Mathf.Pi/60);
	}
}
