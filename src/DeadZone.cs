/*
 * Moves the first node in the Player group to the SpawnPosition marker whenever a Player-group
 * body enters this area.
 */
using Godot;

public partial class DeadZone : Area3D
{
    private Node3D SpawnPos;
    private Node3D Player;

    public override void _Ready() {
        SpawnPos = GetNode<Marker3D>("%SpawnPosition");

        Player = (Node3D)GetTree().GetFirstNodeInGroup("Player");
    }

    private void _on_body_entered(Node3D body) {
        if (body.IsInGroup("Player")) {
            Player.GlobalPosition = SpawnPos.GlobalPosition;
        }
    }

}
