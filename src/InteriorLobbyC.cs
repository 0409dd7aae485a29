/*
 * Lobby level that rarely swaps its music and reveals the pool warp when the keypad unlocks.
 */
using Godot;

public partial class InteriorLobbyC : levelinit
{
    public override void _Ready()
    {
        base._Ready();
        // The integer range is inclusive, so this hits once in 501 loads.
        if (GD.RandRange (0, 500) == 0)
        {
            a.StopAll();
            a.Play ((int)AudioManager.Ids.Hope, 1.0f, 0.0f, 1f);
        }
    }


    private void _on_world_key_pad_unlock()
    {
        GetNode<Node3D> ("Entities/PoolWarp").Visible = true;
    }
}
