/*
 * Reads steering for the airship only while mounted, turning the move, up and down actions into a
 * three-axis vector, and loads a packed scene into a field once ready.
 */
using Godot;

public partial class Airship : Vehicle
{
    private PackedScene missile;
    public override Vector3 InputProcess()
    {
        Vector3 inputDir = Vector3.Zero;
        // When not mounted, every axis stays zero.
        if (mounted)
        {
            inputDir.X = Input.GetAxis("move_left", "move_right");
            inputDir.Z = Input.GetAxis("move_forward", "move_back");
            // Y comes from "up" minus "down", so holding up climbs.
            inputDir.Y = Input.GetAxis("down", "up");
        }
        return inputDir;
    }

    public override void _Ready()
    {
        base._Ready();
        missile = ResourceLoader.Load<PackedScene>("uid://cb06tw272gxqo");
    }
}
