using Godot;

public partial class Respawner : Node3D
{
	public override void _Ready()
	{
		var children = GetChildren();
		foreach (var n in children)
		{
			SetRespawn(n);
		}
	}

	private void SetRespawn(Node node)
	{
		if (node is DialogNPC npc)
		{
			// Template copy taken before the original can die; 15 keeps signals, groups, scripts
			// and instancing.
			var nokids = npc.Duplicate(15);
			npc.Death += () =>
			{
				AddChild(nokids);
				SetRespawn(nokids);
				// Duplicates again so the next death has a fresh copy to add.
				nokids = nokids.Duplicate(15);

			};
		}

		else if (node is Enemy enemy)
		{
			var nomrh = enemy.Duplicate(15);
			enemy.Died += () =>
			{
				AddChild(nomrh);
				SetRespawn(nomrh);
				nomrh = nomrh.Duplicate(15);

			};
		}
	}


}
