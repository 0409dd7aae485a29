/*
 * Counts key pickups and enemy deaths, and once both targets are met it switches the NPC's dialog
 * and plays a success sound. Enemy death signals are hooked two seconds after _Ready. A separate
 * jumpscare reveals a hidden room, moves the player there and removes the NPC, and a timer later
 * hides the scare image.
 */
using Godot;

[ScriptPath("res://Scripts/SceneScripts/SKWorld/AlvetixWorld.cs")]
public partial class AlvetixWorld : levelinit
{
    private const int keysCollectedNeeded = 3; // Keys
    private const int enemiesDestroyedNeeded = 5; // Enemies

    private int currentkeys = 0;
    private int currentenemiesdestroyed = 0;

    private bool done = false;

    // This level's sounds, on the closest AudioManager.Ids entries.
    enum Sounds { SECRET_INTERACT = AudioManager.Ids.Success, BONUS_SCARE_2 = AudioManager.Ids.Scare, BONUS_SCARE_3 = AudioManager.Ids.OddScream, I_LIED = AudioManager.Ids.DemonLaugh }

    public override void _Ready()
    {
        base._Ready();

        // Connect the enemy signals once the level has settled
        GetTree().CreateTimer(2.00f).Timeout += initSignals;
    }

    private void _on_key_collected()
    {
        currentkeys += 1;
        VictoryCheck();
    }

    private void initSignals()
    {
        // Process all the enemy signals
        var entities = GetNode<Node>("Entities");
        var entitieschildren = entities.GetChildren();

        foreach (var entity in entitieschildren)
        {
            if (entity is Enemy enemy)
            {
                // Only Enemy nodes that are direct children of Entities when the timer fires are
                // counted.
                enemy.Died += _on_enemy_killed;
            }
        }
    }

    private void _on_enemy_killed()
    {
        currentenemiesdestroyed += 1;
        VictoryCheck();
    }

    private void VictoryCheck()
    {
        // Equality means the check passes only when a call sees exactly 3 keys and 5 kills, and
        // done keeps it from firing twice.
        if (!done && currentkeys == keysCollectedNeeded && currentenemiesdestroyed == enemiesDestroyedNeeded)
        {
            var npc = GetNode<DialogNPC>("Entities/NPC");

            npc.dialogKey = "AlvetixQuestComplete";

            a.Play((int)Sounds.SECRET_INTERACT, 0.85f, 0f, 2f);

            done = true;
        }
    }

    private void Jumpscare()
    {
        // Show the room!
        GetNode<Node3D>("%Room").Visible = true;

        // Show the jumpscare image
        GetNode<TextureRect>("UserInterface/Jumpscare").Visible = true;

        // Stopping every sound first lets the scare sound play alone.
        a.StopAll();

        a.Play((int)Sounds.BONUS_SCARE_2, 0.85f, 0f, 2f);

        GetTree().CreateTimer(3f).Timeout += _jumpscareend;

        playa.GlobalPosition = GetNode<Marker3D>("%RoomMarker").GlobalPosition;

        // The saved flag makes the laugh play only on the first jumpscare.
        if (!Flags.array[(int)Flags.Saves.SKWorldRoom])
        {
            GetNode<AudioManager>("/root/AudioManager").Play((int)Sounds.I_LIED, 1.00f, 0f, 1f);
            Flags.array[(int)Flags.Saves.SKWorldRoom] = true;
        }
        
        GetNode<DialogNPC>("Entities/NPC").QueueFree();
    }

    private void _jumpscareend()
    {
        GetNode<TextureRect>("UserInterface/Jumpscare").Visible = false;

        a.Play((int)Sounds.BONUS_SCARE_3, 1.00f, 0f, 1f);
    }
}
