using Godot;

public partial class ragdoll : Skeleton3D
{
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// With no bone names given, every physical bone goes limp immediately.
		PhysicalBonesStartSimulation();
		
	}

	
}
