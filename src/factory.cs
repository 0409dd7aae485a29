/*
 * Keeps the boss out of the scene until six enemy deaths are counted, then restores it; each later
 * death plays a success sound, and the seventh reveals the gem and switches the NPC's dialog.
 */
using Godot;

public partial class factory : levelinit
{
	private sbyte enemyCount = 6;
	private Node3D boss;
	private Entities Entities;
	public override void _Ready()
	{
		base._Ready();
		Entities = GetNode<Entities>("Entities");
		boss = GetNode<Node3D>("Entities/Boss");
		// Detached rather than freed so it can be re-added later.
		Entities.RemoveChild(boss);
	}
	void _on_enemy_died()
	{
		enemyCount -= 1;
		if (enemyCount == 0)
		{
			Entities.AddChild(boss);
		}
		if (0 > enemyCount)
		{
			a.Play((int)AudioManager.Ids.Success, 1f, 0f, 1f);
		}
		if (enemyCount == -1)
		{
            Node3D shard = GetNode<Node3D>("Obj/Gem");
			var dialog = GetNode<DialogNPC>("Entities/NPC");
			dialog.dialogKey = "Factory1";
			shard.ProcessMode = ProcessModeEnum.Inherit;
			shard.Visible = true;
		}
	}
	public override void _ExitTree()
	{
		base._ExitTree();
		// A boss still detached when the level goes is freed with it.
		if (boss.GetParent() == null)
			boss.QueueFree();
	}
}
