/*
 * When ready, tints the cat mesh red or blue by team through its first surface override material.
 */
using Godot;

public partial class mc_hospital_bed : MeshInstance3D
{
    [Export] private bool redteam = false;

	public override void _Ready()
	{
		var mesh = GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
		// Changing a copy keeps the tint off any other mesh sharing the original material.
		StandardMaterial3D mat = mesh.GetSurfaceOverrideMaterial(0).Duplicate(false) as StandardMaterial3D;
		
		if (redteam)
		{
			mat.AlbedoColor = Colors.Red;
		} else {
			mat.AlbedoColor = Colors.Blue;
		}
		
		mesh.SetSurfaceOverrideMaterial(0, mat);
	}
}
