/*
 * On cleanup, an instance of the exported scene replaces the rock at its position.
 */
using Godot;


public partial class CaveMinerock : Minerock
{
	[Export]
	private PackedScene NodeToSpawn;
	protected override void cleanUp()
	{
		var spawned = NodeToSpawn.Instantiate<Node3D>();
		spawned.Position = this.Position;
		AddSibling(spawned);
		QueueFree();
	}
}
