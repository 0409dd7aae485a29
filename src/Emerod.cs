/*
 * Collectible that spins and, when a Player-group body enters while it is visible, plays a sound,
 * may bump the GameManager counter and set its save flag, then frees itself.
 */
using Godot;

public partial class Emerod : Area3D
{
	private GameManager GameManager;
	private Node3D Player;

	[Export]
	private Flags.Saves val;

	[Export] private bool count = true;
	[Export] private bool important = true;

	public override void _Ready()
	{
		GameManager = GetNode<GameManager>("/root/GameManager");
		Player = (Node3D)GetTree().GetFirstNodeInGroup("Player");
		// Already-collected important pickups remove themselves on load.
		if (Flags.array[(int)val] && important)
		{
			QueueFree();
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		// Three degrees per physics frame.
		RotateY(0.05235988f);
	}

	private void _on_body_entered(Node3D body)
	{
		if (Visible)
		{
			if (body.IsInGroup("Player"))
			{
				GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Emerod);
				if (count)
				{
					GameManager.emerodcount += 1;
				}
				if (important)
				{
					Flags.SetFlagTrue(val);
				}
				QueueFree();
			}
		}
	}
}
