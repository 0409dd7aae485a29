/*
 * Pushes the car along its local -Z by speed each physics step, with vertical velocity cleared,
 * and respawns it when stuck. Its position is sampled 1.5 s after ready and every 3 s after that.
 * More than 200 consecutive physics frames exactly at the sample put it back at its spawn
 * transform.
 */
using Godot;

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
		LinearVelocity = new Vector3(LinearVelocity.X, 0, LinearVelocity.Z) + GlobalTransform.Basis * new Vector3(0, 0, -speed);
	}

	private void CheckPos()
	{
		lastpos = GlobalPosition;

		GetTree().CreateTimer(3f).Timeout += CheckPos;
	}

	public override void _PhysicsProcess(double delta)
	{
		if (GlobalPosition == lastpos)
		{
			i++;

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
