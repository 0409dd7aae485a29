using Godot;

public partial class RandTexture : MeshInstance3D
{
	[Export] private Texture2D[] textures = new Texture2D[0];
	[Export] private Texture2D[] normals = new Texture2D[0];

	public override void _Ready()
	{
		if (textures.Length > 1)
		{
			// Duplicate so only this mesh changes; editing the shared material would retexture
			// every instance using it.
			StandardMaterial3D mat = GetSurfaceOverrideMaterial(0).Duplicate() as StandardMaterial3D;
			int pick = GD.RandRange(0, textures.Length - 1);
			mat.AlbedoTexture = textures[pick];
			if (normals.Length > 1)
			{
				// The normal map at the albedo texture's index is the one that matches it.
				mat.NormalTexture = normals[pick % normals.Length];
			}
			SetSurfaceOverrideMaterial(0, mat);
		}
	}
}
