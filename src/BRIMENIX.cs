using Godot;
using System;

/// <summary>
/// City Car
/// </summary>
public partial class car : RigidBody3D
{
	[Export] private float speed;
	private Transform3D spawnpos;
	private Vector3 lastpos = new Vector3();
	private int i = 0;

	public override void _Ready()
	{
		spawnpos = GlobalTransform;
		GetTree().CreateTimer(1.5f).Timeout += CheckPos;
	}

	public override void _IntegrateForces(PhysicsDirectBodyState3D state)
	{
		// Vertical velocity is dropped each step, and thrust is added along the body's local -Z
		// axis.
		LinearVelocity = new Vector3(LinearVelocity.X, 0, LinearVelocity.Z) + GlobalTransform.Basis * new Vector3(0, 0, -speed);
	}

	private void CheckPos()
	{
		lastpos = GlobalPosition;

		GetTree().CreateTimer(3f).Timeout += CheckPos;
	}

	public override void _PhysicsProcess(double delta)
	{
		// lastpos is resampled every 3 seconds by CheckPos, and any movement at all resets the
		// counter.
		if (GlobalPosition == lastpos)
		{
			i++;

			// At 60 physics ticks per second, 200 frames is about 3.3 seconds without any exact
			// change in position before the car returns to spawn.
			if (i > 200)
			{
				LinearVelocity = Vector3.Zero;
				GlobalTransform = spawnpos;
			}
		}
		else
		{
			i = 0;
		}
	}
}
/// <summary>
/// This is the main script for the City level
/// Should only handle METADATA, not run any code
///
/// All ready logic should be handled in levelinit.cs
///
/// </summary>
public partial class City : levelinit
{

}
/// <summary>
/// Cat Warp.
/// </summary>
public partial class HeadstoneWarpTrigger : StaticBody3D
{
	// NPC
	private bool done = false;
	public void NpcInteract()
	{
		// Do nothing if already loaded
		if (done)
			return;

		// Get load
		Load load = (Load)GetNode("/root/Load");

		// Set flag saying we visited the kitten graveyard
		Flags.SetFlagTrue(Flags.Saves.VisitedKittenGraveyard);

		// Save game
		if (!GameManager.debug)
			Flags.SaveData();

		// Load the graveyard scene
		load.LoadScene("uid://cw7yqgoe16w5o", true);

		done = true;
	}
}
/// <summary>
/// Poster
/// </summary>
public partial class MissingPoster : Node3D
{
	private Node3D poster;
	private GpuParticles3D Particles;
	/// <summary>
	/// Static, so the count is shared by all posters and outlives a reload of the scene.
	/// </summary>
	static byte count = 0;
	private AudioManager Audio;

	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		poster = GetNode<Node3D>("MeshInstance3D");

		Particles = GetNode<GpuParticles3D>("GPUParticles3D");

		if (!Flags.array[32])
			poster.Visible = false;
		else
			Particles.Emitting = false;
	}

	private void _on_body_entered(Node body)
	{
		// Only hidden posters count, so each poster counts once.
		if (body is player && !poster.Visible)
		{
			Audio.Play((int)AudioManager.City.GetLedgeSound);
			poster.Visible = true;
			Particles.Emitting = false;
			count += 1;

			// The marker appears only on the sixth find, and only while flag 32 is unset.
			if (count == 6 && !Flags.array[32])
			{
				Audio.Play((int)AudioManager.City.SquareOnTheMap, 2f, 0f, 5f);
				GetNode<Node3D>("/root/City/Obj/MeshInstance3D").Visible = true;
			}
		}
	}
}
/// <summary>
/// Resets level once all items collected.
/// </summary>
public partial class MoneyGoal : Area3D
{
	[Export] private Emerod em;

	private void _on_body_entered(Godot.Node body)
	{
		if (body is player)
		{
			player p = (player)body;

			if (p.Equip.activeability == Ability.Equip.Moneybag)
			{
				p.Equip.activeability = Ability.Equip.Pickup;
				p.Equip.RefreshAbility();
				GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.City.MonagainerLeon);
				em.Visible = true;
			}
		}
	}
}
