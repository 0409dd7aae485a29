/*
 * Spawns temporary unshaded debug geometry, a line segment or a random-coloured sphere, under the
 * scene root. Both draw methods build a MeshInstance3D with its material and pass it to
 * FinalCleanup, which attaches it and schedules its removal.
 */
using Godot;

public partial class Draw3D : Node
{
	public void drawLine(Vector3 pos1, Vector3 pos2, Color color, float time) { 
		MeshInstance3D mi = new MeshInstance3D();
		ImmediateMesh im = new ImmediateMesh();
		OrmMaterial3D material = new OrmMaterial3D();

		mi.Mesh = im;
		im.SurfaceBegin(Mesh.PrimitiveType.Lines, material);
		im.SurfaceAddVertex(pos1);
		im.SurfaceAddVertex(pos2);
		im.SurfaceEnd();

		material.ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded;
		material.AlbedoColor = color;
		FinalCleanup(mi, time);
	}

	async void FinalCleanup(MeshInstance3D mesh, float time) {
		GetTree().Root.AddChild(mesh);
		// A time of exactly 1 means one physics frame, not one second; other positive values are
		// seconds on a timer, and zero or negative leaves the mesh in place.
		if (time == 1) {
			await ToSignal(GetTree(), SceneTree.SignalName.PhysicsFrame);
			mesh.QueueFree();
		}
		else if (time > 0) {
			await ToSignal(GetTree().CreateTimer(time), SceneTreeTimer.SignalName.Timeout);
			mesh.QueueFree();

		}

	}

	static Color randColour() 
	{
		return new Color((float)GD.RandRange(0, 1), (float)GD.RandRange(0, 1),(float)GD.RandRange(0, 1), 1);
	}


	public void drawCircle(Vector3 pos, float time, float radius = 0.5f) 
	{
		MeshInstance3D mi = new MeshInstance3D {
			Mesh = new SphereMesh {
				Radius = radius
			}
		};
		mi.Position = pos;

		OrmMaterial3D material = new OrmMaterial3D();
		material.ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded;
		material.AlbedoColor = randColour();
		mi.MaterialOverride = material;

		FinalCleanup(mi, time);
	}
}
