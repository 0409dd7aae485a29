using Godot;

public partial class fonecall : Area3D
{
	bool started = false;
	AudioStreamPlayer phonesounds;
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		phonesounds = GetNode<AudioStreamPlayer>("phone");
	}

	private void _on_area_entered(Node3D body)
	{
		if (body is missile)
		{
			// The guard keeps a second missile from replaying the ring and subscribing reveal
			// twice.
			if (!started)
			{
				phonesounds.Play(0);
				// The collectible appears only after the ringing sound finishes.
				phonesounds.Finished += reveal;
			}
			started = true;
		}
	}

	void reveal()
	{
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.PrankReaction, 1, 0, 1);
		GetNode<Node3D>("/root/sillylevel/Shards/Emerod").Visible = true;
	}
}
