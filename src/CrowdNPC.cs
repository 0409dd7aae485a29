/*
 * Gives each crowd NPC a random skin by copying its mesh's surface material and setting a texture
 * picked from the shared skin list.
 */
using Godot;

public partial class CrowdNPC : Node3D
{
	MeshInstance3D mesh;

	public override void _Ready()
	{
		 mesh = GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
		// Copying the material first means changing the texture affects only this NPC, not others
		// sharing the original.
		StandardMaterial3D mat = mesh.GetSurfaceOverrideMaterial(0).Duplicate(false) as StandardMaterial3D;
		// RandRange includes both ends, so skinsArray needs at least eleven entries.
		mat.AlbedoTexture = ResourceLoader.Load<Texture2D> (GameManager.skinsArray[GD.RandRange(0, 10)]);;
		mesh.SetSurfaceOverrideMaterial(0, mat);
	}
}
