/*
 * Homes in on the player at 0.08 units per physics tick and counts player contacts in a counter
 * shared by every instance. At three contacts it captures the player and drags them toward a point
 * 20 units above player.initpos. Ten seconds later, reset zeroes the counter and sends it toward a
 * random point, and after 60 more seconds it chases again.
 */
using Godot;
using System;

public partial class Giggler : Area3D
{
	public Vector3 TargetVector;

	/// <summary>
	/// Static, so contacts with any giggler add up together, and each new giggler zeroes it in
	/// _Ready.
	/// </summary>
	private static int gigglesUntilDigging = 0;

	private player playa;

	private bool captured = false;

	public override void _Ready()
	{
		gigglesUntilDigging = 0;
		playa = (player)GetTree().GetFirstNodeInGroup("Player");
		TargetVector = playa.GlobalPosition;
	}

	public override void _PhysicsProcess(double delta)
	{
		if (!captured)
		{
			TargetVector = playa.GlobalPosition;
		}
		var dir = (TargetVector - GlobalPosition).Normalized();
		Position += dir * 0.08f;

		// Stays true until reset runs, so this block repeats every tick; the 10 second timer starts
		// only on the tick of capture.
		if (gigglesUntilDigging >= 3)
		{
			if (!captured) GetTree().CreateTimer(10, processAlways: true).Timeout += reset;
			captured = true;
			playa.Position = Position;
			TargetVector = new Vector3(player.initpos.X, player.initpos.Y + 20f, player.initpos.Z);
		}
	}

	private async void reset()
	{
		gigglesUntilDigging = 0;
		TargetVector = new Vector3(GD.RandRange(-500,500), GD.RandRange(0,100), GD.RandRange(-500,500));
		await ToSignal(GetTree().CreateTimer(60, processAlways: true), SceneTreeTimer.SignalName.Timeout);
		captured = false;
	}


	private void _on_body_entered(Node3D body)
	{
		if (body is player)
		{
			if (gigglesUntilDigging < 3 && !captured)
			{
				gigglesUntilDigging += 1;
			}
			// Each contact slows the player by 0.5, which is undone on exit; crossbowShot clears
			// all of it.
			playa.speedsubtract += 0.5f;
		}
	}


	private void _on_body_exited(Node3D body)
	{
		if (body is player)
		{
			if (gigglesUntilDigging > 0 && !captured)
			{
				gigglesUntilDigging -= 1;
			}
			playa.speedsubtract -= 0.5f;
		}
	}

	public void crossbowShot()
	{
		playa.speedsubtract = 0;
		QueueFree();
	}
}
