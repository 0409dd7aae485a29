/*
 * Sets up the lobby from save flags and events. On load it changes or removes the cat NPCs. NPC
 * deaths reveal the room door once a quota is met, and the keypad reveals the key.
 */
using Godot;
using System;

public partial class InteriorLobbyB : levelinit
{
	private byte killednpcs = 0;
	private bool done = false;
	private bool kpdone = false;
	private const byte quota = 4;
	public override void _Ready()
	{
		base._Ready();
		if (Flags.array[(int)Flags.Saves.InteriorLobbyBRoom] == false && Flags.array[(int)Flags.Saves.InteriorLobbyBKey] == true)
		{
			foreach (Node i in GetNode<Node3D>("Entities").GetChildren())
			{
				if (i is CuCatNPC catNPC)
				{
					catNPC.dialogKey = "IntBCongrats";
				}
			}
		}
		else if (Flags.array[(int)Flags.Saves.InteriorLobbyBRoom] == true)
		{
			foreach (Node i in GetNode<Node3D>("Entities").GetChildren())
			{
				if (i is CuCatNPC catNPC)
				{
					catNPC.QueueFree();
				}
			}
		}
	}

	private void _on_npc_death()
	{
		// The done flag stops counting after the quota, so the laugh and door happen only once.
		// For example, the fourth death makes killednpcs 4, which meets the quota of 4.
		if (done)
		{
			return;
		}
		killednpcs++;

		if (killednpcs >= quota)
		{
			a.Play((int)AudioManager.Ids.DemonLaugh, 1.5f, 0f, 1f);
			GetNode<Node3D>("RoomEnterDoor").Visible = true;
			done = true;
		}
	}
	private void _on_key_pad_unlock()
	{
		foreach (Node i in GetNode<Node3D>("Entities").GetChildren())
		{
			if (i is CuCatNPC catNPC)
			{
				catNPC.dialogKey = "IntBCongrats";
			}
			GetNode<Node3D>("Shards/Key").Visible = true;
		}
	}
	private void _on_flower_world_creature_dialog_trigger()
	{
		GetNode<Load>("/root/Load").LoadScene("uid://c0yjmfy2a35xt",true);
	}
}
