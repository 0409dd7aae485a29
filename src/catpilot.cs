/*
 * Plays Walk at 1.5 times speed while moving, and WalkBlink otherwise.
 */
using Godot;

public partial class catpilot : DialogNPC
{
	[Export] AnimationPlayer Animation;
	protected override void Animate()
	{
		if(isMoving())
		{
			Animation.Play("Walk",-1,1.5f,false);
		}
		else
		{
			Animation.Play("WalkBlink");
		}
	}
}
