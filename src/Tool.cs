/*
 * Because of [Tool], runs in the editor too, setting every surface material to nearest filtering
 * with mipmaps.
 */
using Godot;

[Tool]
public partial class Tool : MeshInstance3D
{
	public override void _Ready()
	{
		for (int i = 0; i < Mesh.GetSurfaceCount(); i++)
		{
			((BaseMaterial3D)Mesh.SurfaceGetMaterial(i)).TextureFilter = BaseMaterial3D.TextureFilterEnum.NearestWithMipmaps;
		}
	}
}
