/*
 * Makes this node visible and plays the "dance" animation on its AnimationPlayer when Activate is
 * called.
 */
using Godot;


public partial class ChessDance : Node3D
{
	void Activate()
	{
		Visible = true;
		GetNode<AnimationPlayer>("AnimationPlayer").Play("dance");
	}
}
