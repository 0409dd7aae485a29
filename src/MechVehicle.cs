/*
 * Picks the Walk or Idle animation from movement, but only while on the floor.
 */
using Godot;

public partial class MechVehicle : Vehicle
{
	public override void Animations()
	{
		if (IsOnFloor())
		{
			if (isMoving())
			{
				Animation.Play("Walk", 0.01);
			}
			else
			{
				Animation.Play("Idle");
			}
		}
	}
}
