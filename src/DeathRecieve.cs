using Godot;
using System;

public partial class DeathRecieve : Entities
{
	[Export] private Node3D door;
	[Export] private Node3D victim;
	public override void _Ready()
	{
		// With the IndoorRoom flag set, the victim is freed on load, so its death handler never
		// reveals the door.
		if (Flags.array[(int)Flags.Saves.IndoorRoom])
		{
			victim.QueueFree();
		}
	}
	void _on_victim_death()
	{
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.OddScream, 1f, 0f, 1f);
		door.Visible = true;
	}
}
