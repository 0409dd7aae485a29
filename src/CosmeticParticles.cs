/*
 * Applies the chosen particle cosmetic by putting its animated texture on copies of the draw-pass
 * mesh and material, or stops emission for None.
 */
using Godot;

public partial class CosmeticParticles : GpuParticles3D
{
	[Export]
	bool remote;
	public static readonly string[] TexturePaths = {
		"",
		"uid://b7hgvckomueb3",
		"uid://c06wfkovcwe0i",
		"uid://bjltsv6jytff5",
		"uid://b3srbusg0gule",
		"uid://co53qjimrsoe3",
		"uid://bs1lon3tkvs5y",
		};
	public enum ParticleType
	{
		None,
		Orb,
		Burst,
		Hex,
		Implode,
		Light,
		Flower
	}
	public override void _Ready()
	{
		if (!remote)
		{
			SwapParticle((byte)GameManager.CosmeticIds[1]);
        }
	}
	public void SwapParticle(byte type, bool forme = true)
	{
		// forme stores the choice in GameManager.CosmeticIds[1], which _Ready reads for non-remote
		// emitters. type must be a ParticleType value because it indexes TexturePaths directly.
		if (forme) { GameManager.CosmeticIds[1] = type; }
		if (type != 0)
		{	
			StandardMaterial3D mat = DrawPass1.SurfaceGetMaterial(0).Duplicate() as StandardMaterial3D;
			mat.AlbedoTexture = ResourceLoader.Load(TexturePaths[type]) as AnimatedTexture;
            QuadMesh mesh = DrawPass1.Duplicate() as QuadMesh;
			mesh.SurfaceSetMaterial(0, mat);
			DrawPass1 = mesh;
            Emitting = true;
			return;
		}
		Emitting = false;
    }
}
