/*
 * Opens and closes a door as the player enters or leaves its trigger, playing one animation
 * forward or backward. The closed flag holds the latest request, and Unblock reads it when the
 * animation finishes, switching the collision blocker and playing the matching sound.
 */
using Godot;

public partial class SingleDoor : Node3D
{

	private AnimationPlayer Animation;
	private CollisionShape3D Blocker;
	private AudioManager Audio;
	private bool closed = true;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		Animation = GetNode<AnimationPlayer>("AnimationPlayer");
		Blocker = GetNode<CollisionShape3D>("StaticBody3D/CollisionShape3D");
		Audio = (AudioManager)GetNode("/root/AudioManager");
	}

	public void _on_trigger_body_entered(Node body)
	{
		if (body is player)
		{
			if (!Animation.IsPlaying())
			{
				closed = false;
				Animation.Play("DoorAction_002");
				// Unblock is attached only when the door is idle, then detaches itself; a
				// retrigger mid-animation reuses that handler, which sees the updated flag.
				Animation.AnimationFinished += Unblock;
			}
			else
			{
				closed = false;
				Animation.Play("DoorAction_002");
			}
		}
	}

	public void Unblock(StringName AnimationName)
	{
		if (closed == false)
		{
			Blocker.Disabled = true;
			Audio.Play((int)AudioManager.Ids.DoorOpen);
		}
		else
		{
			Blocker.Disabled = false;
			Audio.Play((int)AudioManager.Ids.DoorClose);
		}
		Animation.AnimationFinished -= Unblock;
	}

	public void _on_trigger_body_exited(Node body)
	{
		if (body is player)
		{
			if (!Animation.IsPlaying())
			{
				closed = true;
				Animation.PlayBackwards("DoorAction_002");
				Animation.AnimationFinished += Unblock;
			}
			else
			{
				closed = true;
				Animation.PlayBackwards("DoorAction_002");
			}
		}
	}
}
