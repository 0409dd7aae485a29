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
			mat.AlbedoTexture = textures[GD.RandRange(0, textures.Length - 1)];
			if (normals.Length > 1)
			{
				mat.NormalTexture = normals[GD.RandRange(0, normals.Length - 1)];
			}
			SetSurfaceOverrideMaterial(0, mat);
		}
	}
}
