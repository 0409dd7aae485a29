/*
 * Turns a gem dropped in into the visible key with a success sound; any other rigid body falling
 * in is destroyed.
 */
using Godot;


public partial class FactoryForge : Area3D
{
	private void _on_body_entered(Node3D body)
	{
		if (body.IsInGroup("Gem"))
		{
			var audio = GetNode<AudioManager>("/root/AudioManager");
			audio.Play((int)AudioManager.Ids.Success, 1f, 0f, 1f);
			var key = (Node3D)GetNode("/root/Factory/Shards/Key");
			key.Visible = true;
			body.QueueFree();
		}
		else if (body is RigidBody3D)
			body.QueueFree();
	}
}
