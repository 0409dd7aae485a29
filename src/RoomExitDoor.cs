/*
 * When the player enters, the parent room is hidden and the player is moved out, stopped and
 * snapped to the floor.
 */
using Godot;

public partial class RoomExitDoor : Area3D
{
	[Export] private Vector3 exitPos;
	[Export] private Marker3D exitMarker;

	private void _on_area_entered(Node3D body)
	{
		if (body.IsInGroup("Player"))
		{
			GetParent<Node3D>().Visible = false;
			player playa = body as player;

			// Without a marker, exitPos is applied as a local position.
			if (exitMarker == null)
			{
				body.Position = exitPos;
			}
			else
			{
				playa.GlobalPosition = exitMarker.GlobalPosition;

				playa.rotateCamera(exitMarker.GlobalRotation);
				playa.ApplyFloorSnap();
			}
			playa.Velocity = Vector3.Zero;
			playa.ApplyFloorSnap();
			playa.rotateCamera(playa.getCamRotation());
		}
	}
}
