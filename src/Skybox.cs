/*
 * Builds a scaled-up cube-style sky from six exported textures by adding a mesh child and giving
 * each of its surfaces its own material. Because of [Tool], this also runs in the editor.
 */
using Godot;

[Tool]
public partial class Skybox : Node3D
{
	[Export] private CompressedTexture2D Front;
	[Export] private CompressedTexture2D Back;
	[Export] private CompressedTexture2D Bottom;
	[Export] private CompressedTexture2D Top;
	[Export] private CompressedTexture2D Left;
	[Export] private CompressedTexture2D Right;

	private static StandardMaterial3D createMat(CompressedTexture2D texture){
		StandardMaterial3D material = new StandardMaterial3D();
		// Culling is off so faces render when viewed from inside. Unshaded keeps scene lighting
		// from tinting the sky. Nearest filtering keeps texels sharp.
		material.CullMode = StandardMaterial3D.CullModeEnum.Disabled;
		material.ShadingMode = StandardMaterial3D.ShadingModeEnum.Unshaded;
		material.TextureFilter = StandardMaterial3D.TextureFilterEnum.Nearest;
		material.AlbedoTexture = texture;
		return material;
	}

	public override void _Ready() {
		MeshInstance3D mi = new MeshInstance3D(){Name = "SkyMeshInstance", Mesh = ResourceLoader.Load<Mesh>("uid://i7404t62hrxb"), CastShadow = GeometryInstance3D.ShadowCastingSetting.Off};
		// Scaling this node also scales the child mesh added below.
		Scale = new Vector3I(300,300,300);
		AddChild(mi);
		// Surface indices 0 to 5 of the loaded mesh receive Bottom, Top, Front, Left, Back and
		// Right in that order.
		mi.SetSurfaceOverrideMaterial(0, createMat(Bottom));
		mi.SetSurfaceOverrideMaterial(1, createMat(Top));
		mi.SetSurfaceOverrideMaterial(2, createMat(Front));
		mi.SetSurfaceOverrideMaterial(3, createMat(Left));
		mi.SetSurfaceOverrideMaterial(4, createMat(Back));
		mi.SetSurfaceOverrideMaterial(5, createMat(Right));
	}
}
