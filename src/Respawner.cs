/*
 * Respawns each DialogNPC or Enemy child. A copy is duplicated ahead of time and added when the
 * original dies, then wired the same way with a fresh copy ready for its own death.
 */
using Godot;

public partial class Respawner : Node3D
{
	public override void _Ready()
	{
		foreach (var n in GetChildren())
		{
			SetRespawn(n);
		}
	}

	private void SetRespawn(Node node)
	{
		if (node is DialogNPC npc)
		{
			var npcCopy = npc.Duplicate(15);
			npc.Death += () =>
			{
				AddChild(npcCopy);
				SetRespawn(npcCopy);
				npcCopy = npcCopy.Duplicate(15);

			};
		}

		else if (node is Enemy enemy)
		{
			var enemyCopy = enemy.Duplicate(15);
			enemy.Died += () =>
			{
				AddChild(enemyCopy);
				SetRespawn(enemyCopy);
				enemyCopy = enemyCopy.Duplicate(15);

			};
		}
	}


}
