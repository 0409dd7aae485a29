/*
 * Shows its particle type's animated texture on its mesh and, when the player touches it, equips
 * that particle effect or clears it to 0 if already equipped.
 */
using Godot;

public partial class ParticlePickup : Area3D
{
	[Export] private CosmeticParticles.ParticleType particletype;
	public override void _Ready()
	{
		var mesh = GetNode<MeshInstance3D>("MeshInstance3D");
		// Duplicated so the override texture does not change other meshes sharing this material.
		var material = mesh.Mesh.SurfaceGetMaterial(0).Duplicate() as StandardMaterial3D;
		material.AlbedoTexture = ResourceLoader.Load<AnimatedTexture>(CosmeticParticles.TexturePaths[(byte)particletype], cacheMode: ResourceLoader.CacheMode.Reuse);
		mesh.SetSurfaceOverrideMaterial(0, material);
	}
	private void _on_body_entered(Node body)
	{
		if (body is player)
		{
			player p = body as player;
			if (GameManager.CosmeticIds[1] != (byte)particletype)
			{
				p.particle.SwapParticle((byte)particletype, true);
			}
			else { 
			p.particle.SwapParticle(0, true);
			}
		}
	}
}
