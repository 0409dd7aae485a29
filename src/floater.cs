/*
 * Drifts the body with a random horizontal force.
 */
using Godot;
using System;

public partial class floater : RigidBody3D
{
	[Export] private float Range = 0.05f;
	public override void _Ready()
	{
		
	}
	
	public override void _PhysicsProcess(double delta)
	{
		// Each of x and z is drawn within ±Range, and y stays 0.
		Vector3 randfor = new Vector3((float)GD.RandRange(-Range, Range), 0, (float)GD.RandRange(-Range, Range));
		// The force is replaced each physics frame rather than added to, so it never builds up.
		ConstantForce = randfor;
	}
}
