/*
 * Frees every RigidBody3D that enters the area and, after CorrectKeyInput reveals the mesh and
 * plays clapping, teleports the player to the scene's RoomLandMarker.
 */
using Godot;
using System;

public partial class RigidBodyDestruction : Area3D
{
	/// <summary>
	/// Set only by CorrectKeyInput and never cleared here, so the warp stays armed.
	/// </summary>
	private bool warpactive;
	private void _on_body_entered(Node body)
	{
		if (body is RigidBody3D)
			body.QueueFree();
		// Warping happens only after CorrectKeyInput has run and while OceanTempleRoom is unset.
		if(body is player && warpactive && !Flags.array[(int)Flags.Saves.OceanTempleRoom])
		{
			var p = (player)body;
			var level = GetTree().CurrentScene.GetNode<Marker3D>("RoomLandMarker");
			p.GlobalPosition = level.GlobalPosition;
			p.rotateCamera(level.Rotation);
			p.SetVelocity(Vector3.Zero);
		}
	}
	private void CorrectKeyInput()
	{
		GetNode<Node3D>("MeshInstance3D").Visible = true;
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Clapping,1.5f);
		warpactive = true;
	}
}
