/*
 * When the player enters, picks a dialogue key for Lucy, spawns the luci scene under
 * %UserInterface with that key, then removes this trigger. The key is the first responses entry
 * whose flag is unset, else a random "LucyRandom" key, but "LucyIntro" while MetLuci is unset.
 */
using Godot;

public partial class lucycreator : Area3D
{

    [Export]
    Godot.Collections.Dictionary<Flags.Saves, string> responses;
    string response;

    public override void _Ready()
    {

    }

    private void _on_body_entered(Node3D body)
    {
        if (body is not player)
            return;

        response = "";

        if (responses != null)
        foreach (var entry in responses)
        {
            // The first unset flag in the dictionary's enumeration order wins, so entry order sets
            // story priority.
            if (!Flags.array[(ushort)entry.Key])
            {
                response = entry.Value;
                break;
            }

        }
        else
        {
            GameManager.PrintDebug("Luci response dictionary is null.", GameManager.OutputType.Error);
        }

        if (response == "")
        {
            // Both bounds are inclusive, giving "LucyRandom0" through "LucyRandom3".
            response = "LucyRandom" + GD.RandRange(0, 3);
        }

        if (!Flags.array[(ushort)Flags.Saves.MetLuci])
        {
            response = "LucyIntro";
        }

        // If hidden or not in group "Player", nothing spawns and the trigger stays for the next
        // entry.
        if (Visible)
        if (body.IsInGroup("Player"))
        {
            luci l = ResourceLoader.Load<PackedScene>("uid://bu43s0uj2aipb").Instantiate<luci>();
            
            l.key = response;

            if (!Flags.array[(ushort)Flags.Saves.MetLuci])
            Flags.SetFlagTrue(Flags.Saves.MetLuci);

            GetNode<CanvasLayer>("%UserInterface").AddChild(l);

            // Freeing the trigger means each placed instance opens its dialogue once.
            QueueFree();

          
        }

    }
}
