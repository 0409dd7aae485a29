/*
 * Tints this mesh a random colour on ready, using a copy of its first surface material set as an
 * override.
 */
using Godot;

[ScriptPath("res://Scenes/objects/RandomColour.cs")]
	public partial class RandomColour : MeshInstance3D
	{
		[Export] private float alpha = 1.0f;
		private Godot.Color color;
		public override void _Ready()
		{
			// The copy keeps other meshes that share this material from changing colour.
			StandardMaterial3D mat = (StandardMaterial3D)Mesh.SurfaceGetMaterial(0).Duplicate();
			color = new Godot.Color(GD.Randf(), GD.Randf(), GD.Randf(), alpha);
			mat.Transparency = StandardMaterial3D.TransparencyEnum.Alpha;
			mat.AlbedoColor = color;
			MaterialOverride = mat;
		}
    }
