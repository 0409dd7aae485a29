/*
 * Shows its exported glasses type and toggles that type on a player who enters.
 */
using Godot;
using System;

public partial class GlassesPickup : Area3D
{
	[Export]
	private Glasses.Types Type;
	
	public override void _Ready()
	{
		GetNode<MeshInstance3D>("MeshInstance3D").Mesh = ResourceLoader.Load<ArrayMesh>(Glasses.GlassesPaths[(Byte)Type], null, ResourceLoader.CacheMode.Reuse);
	}

	private void _on_body_entered(Node body)
	{
		if (body is player player)
		{
			// If the player already wears this type, for example Nerd (2) on a Nerd pickup, the
			// glasses are removed instead.
			if (GameManager.CosmeticIds[2] != (Byte)Type)
			{
				player.glasses.SwapGlasses((Byte)Type);
			}
			else
			{
				player.glasses.SwapGlasses(0);
			}
		}
	}
}
