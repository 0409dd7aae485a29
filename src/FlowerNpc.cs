/*
 * A dialog NPC that, once damaged, swaps its neutral face for a scared one and speeds up.
 */
using Godot;

public partial class FlowerNpc : DialogNPC
{
    protected override void damageReaction(Node3D source)
    {
        base.damageReaction(source);
        GetNode<MeshInstance3D>("Node3D/FaceNeutral").Visible=false;
        GetNode<MeshInstance3D>("Node3D/FaceScared").Visible=true;
        speed=8f;
    }
}
