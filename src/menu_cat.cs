/*
 * On ready, dresses the menu cat from GameManager's hat, particle and glasses entries and its skin
 * settings, then plays AnimToPlay. Each time _on_animation_finished is called, AnimToPlay starts
 * again, so the animation loops.
 */
using Godot;

public partial class menu_cat : Node3D
{
	public override void _Ready()
	{
		// Entries 0, 1 and 2 of CosmeticIds go to the hat, the particles and the glasses.
		GetNode<Hat>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D/hat").SwapHat(GameManager.CosmeticIds[0], true);
		GetNode<CosmeticParticles>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D3/Cosmetic").SwapParticle(GameManager.CosmeticIds[1], true);
		GetNode<Glasses>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D4/glasses").SwapGlasses(GameManager.CosmeticIds[2], true);
		UpdateSkin();

		Anim = GetNode<AnimationPlayer>("RootNode/AnimationPlayer");
		Anim.Play(AnimToPlay);
	}

	[Export] string AnimToPlay;
	AnimationPlayer Anim;

	public void UpdateSkin()
	{
		var material = GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").GetActiveMaterial(0) as StandardMaterial3D;
		if (!GameManager.usecustomskin)
		{
			// currSkin is cast to int to index skinsArray, whose entry is a resource path loaded
			// as a texture.
			material.AlbedoTexture = ResourceLoader.Load<Texture2D>(GameManager.skinsArray[(int)GameManager.currSkin]);
		}
		else
		{
			material.AlbedoTexture = GameManager.customskin;
		}
		// The edited active material is written back as the surface override for surface 0.
		GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").SetSurfaceOverrideMaterial(0, material);
	}

	void _on_animation_finished(string AnimName)
	{
		Anim.Play(AnimToPlay);
	}
}
