/*
 * When a Grinchcube body enters while HolidayTownEmerod is false, this swaps the NPC's dialog,
 * plays a sound, reveals the Emerod and frees the body.
 */
using Godot;
using System;

public partial class Grinchcubearea : Area3D
{
	[Export] private DialogNPC d;
	private void _on_body_entered(Node3D body)
	{
		if (body.IsInGroup("Grinchcube") && Flags.array[(int)Flags.Saves.HolidayTownEmerod] == false)
		{
			d.dialogKey = "HolidayBetray";
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.HowCouldYou, 2,0f,1f);
			GetNode<Emerod>("/root/HolidayTown/Shards/Emerod").Visible = true;
			body.QueueFree();
		}
	}
}
