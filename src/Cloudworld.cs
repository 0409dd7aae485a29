/*
 * A level script that reveals the maze mesh, moves the player to the Mazemark marker's position
 * and rotation, and shows a dialog box keyed to the maze.
 */
using Godot;

public partial class Cloudworld : levelinit
{
    private void EnterMaze()
    {
        GetNode<MeshInstance3D>("NavigationRegion3D/Terrain/Mazwe").Visible = true;
        Marker3D mark = GetNode<Marker3D>("Mazemark");

        playa.GlobalPosition = mark.GlobalPosition;
        playa.rotateCamera(mark.Rotation);

        DialogBox db = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste").Instantiate<DialogBox>();
        db.key = "CloudMazeTime";
        GetNode<CanvasLayer>("%UserInterface").AddChild(db);
    }
}
