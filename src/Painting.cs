/*
 * Gives each painting a random picture on entering the scene by copying the canvas's first
 * material and swapping its albedo texture for one of seven uid-addressed images.
 */
using Godot;

public partial class Painting : Hold
{
	[Export] private MeshInstance3D canvas;
	
	private string[] paintingimgs = [
		"uid://b6gf3k4krir48",
		"uid://ddomvajc2jsht",
		"uid://d0dkpasic7p0q",
		"uid://ch2lawptutlg1",
		"uid://dm2eud38jukpf",
		"uid://dy4d4comb4gc",
		"uid://3pr6uoj5gpyj"
		];
	public override void _Ready()
	{
		base._Ready();
		// Copying keeps other meshes that share this material from changing picture too.
		var Duplicate = canvas.GetActiveMaterial(0).Duplicate() as StandardMaterial3D;
		// GD.RandRange is inclusive at both ends, so 0 to Length-1 yields indices 0 to 6.
		Duplicate.AlbedoTexture = ResourceLoader.Load<Texture2D>(
			paintingimgs[GD.RandRange(0, paintingimgs.Length-1)]
			);
		canvas.MaterialOverride = Duplicate;
	}
}
