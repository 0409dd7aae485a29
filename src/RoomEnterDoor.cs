/*
 * When a body in the "Player" group enters while this door is visible, it is stopped, the
 * unique-named Room node is shown, and the player is moved to the scene's RoomMarker, snapped to
 * the floor and turned to the marker's rotation.
 */
using Godot;
using System;

public partial class RoomEnterDoor : Node3D
{
    [Export] private Flags.Saves val;
    private Marker3D roompos;
    public override void _Ready()
    {
        roompos = GetTree().CurrentScene.GetNode<Marker3D>("%RoomMarker");
    }

    protected virtual void _on_area_entered(Node3D body)
    {
        if (Visible && body.IsInGroup("Player"))
        {
            player playa = (player)body;
            playa.Velocity = Vector3.Zero;
            GetNode<Node3D>("%Room").Visible = true;
            playa.Position = roompos.Position;
            playa.ApplyFloorSnap();
            playa.rotateCamera(roompos.Rotation);
            // The laugh plays only on the first entry for this flag, because the flag is then set.
            if (!Flags.array[(ushort)val])
            {
                GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Laugh2);
                Flags.array[(ushort)val] = true;
            }
        }
    }
}
