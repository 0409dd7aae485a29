using Godot;

[Tool]
public partial class CuCatLover : CuCatNPC
{
    public override void _Ready()
    {
        if (IsInsideTree())
        {
            // Null when the Player group is empty or its first node isn't Node3D.
            NodeToFollow = GetTree().GetFirstNodeInGroup("Player") as Node3D;
        }
        base._Ready();
        Death += () =>
        {
            // When lover dies
            Flags.SetFlagTrue(Flags.Saves.KilledLover); // Set flag of killing lover to true
        };
    }
}
