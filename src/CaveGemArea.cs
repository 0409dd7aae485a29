/*
 * A Gem rigid body entering the area is freed and starts the "event" animation; when an animation
 * ends, the warp sound plays and the exported reveal node is shown.
 */
using Godot;

public partial class CaveGemArea : Area3D
{
	[Export]
	private Key reveal;

	private AnimationPlayer AnimationPlaya;
	public override void _Ready()
	{
		AnimationPlaya = GetNode<AnimationPlayer>("AnimationPlayer");
		// This fires after any animation on this player ends, not only "event".
		AnimationPlaya.AnimationFinished += revealGem;
	}

	private void revealGem(StringName animName)
	{
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Warp);
		reveal.Visible = true;
	}

	private void CleanUp(StringName animName)
	{
	
	}
	private void _on_body_entered(Node body)
	{
		if (body is RigidBody3D && body.IsInGroup("Gem")){
			body.QueueFree();
			AnimationPlaya.Play("event");
		}
	}
}
