/*
 * Replays CubeAction whenever an animation finishes, keeping the clock animating in a loop.
 */
using Godot;

public partial class clock : Node3D
{
	void _on_animation_finished(string animName)
	{
		var player = GetNode<AnimationPlayer>("AnimationPlayer");
		player.Play("CubeAction");
	}
}
