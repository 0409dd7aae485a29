using Godot;

public partial class WaterVolume : MeshInstance3D
{
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// No RenderingDevice means a backend without full rendering support, so the simpler water
		// shader is swapped in.
		if (RenderingServer.GetRenderingDevice()==null)
		{
			var mat = Mesh.SurfaceGetMaterial(0) as ShaderMaterial;
			if (mat == null)
			{
				mat = GetSurfaceOverrideMaterial(0) as ShaderMaterial;
			}
			
			mat.Shader = ResourceLoader.Load<Shader>(
				"res://Assets/Resources/shader/compatwater.gdshader",
				null,
				ResourceLoader.CacheMode.Reuse);

			SetSurfaceOverrideMaterial(0,mat);
			
			
		}
	}
}
