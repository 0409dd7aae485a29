/*
 * Plays the run animation while this dialog NPC moves, otherwise hovering.
 */
using Godot;

public partial class beeee : DialogNPC
{
	[Export] private AnimationPlayer Animation;
	protected override void Animate()
	{
		if (isMoving())
		{
			Animation.Play("run");
			return;
		}
		Animation.Play("hovering");
	}
}
