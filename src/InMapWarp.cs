/*
 * Moves CharacterBody3D bodies that enter this area to a marker, only while the area is visible.
 * The player also gets a camera turn and zero velocity, and every moved body snaps to the floor.
 */
using Godot;

public partial class InMapWarp : Area3D
{

    [Export] private Marker3D MarkerToWarpTo; // The destination marker

    private void _on_body_entered(Node3D Body)
    {
        if (Visible == false) return; // Do nothing if the warp is not active

        if (Body is player p)
        {
            p.Position = MarkerToWarpTo.Position;
            p.rotateCamera(MarkerToWarpTo.Rotation);
            p.SetVelocity(Vector3.Zero); // Reset velocity
            p.ApplyFloorSnap();
        }
        else if (Body is CharacterBody3D GenericNpc)
        {
            Body.Position = MarkerToWarpTo.Position;
            Body.Rotation = MarkerToWarpTo.Rotation;
            GenericNpc.ApplyFloorSnap();
        }

    }

}
