/*
 * Graveyard level that removes the kittens if the save says they were killed and reveals the key
 * once three ghosts die.
 */
using Godot;

public partial class KittenGraveyard : levelinit
{
    private byte banishedghosts = 0;

    public override void _Ready()
    {
        base._Ready();
        if (Flags.array[(int)Flags.Saves.KilledTheKittens])
        {
            var _Kittens = GetTree().GetNodesInGroup("kittens");
            foreach (Node _node in _Kittens)
            {
                _node.QueueFree();
            }
        }
    }
    
    private void _on_cu_cat_ghost_death()
    {
        banishedghosts++;
        // With >=, each ghost death after the third replays the sound and keeps the key visible.
        if (banishedghosts >= 3)
        {
            a.Play((int)AudioManager.Ids.Success);
            GetNode<Node3D>("Shards/Key").Visible = true;
        }
    }
}
