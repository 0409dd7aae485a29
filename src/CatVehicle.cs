/*
 * Plays Walk while grounded and moving, Idle_A while grounded and still.
 */
using Godot;

public partial class CatVehicle : Vehicle
{
	public override void Animations()
	{
		if (IsOnFloor()){
			if(isMoving()){
				Animation.Play("Walk",0.01);
			}
			else{
				Animation.Play("Idle_A");
			}
		}
	}
}
