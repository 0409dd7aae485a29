/*
 * Creates SpawnAmount copies of the RigidBody3D scene at path Node2Spawn as children at random
 * positions.
 */
using Godot;

public partial class SimpleSpawner : Node3D
{
    [Export] string Node2Spawn;
    [Export] int radius;
    [Export] private int SpawnAmount;
    public override void _Ready()
    {
        for (int i = 0; i < SpawnAmount; i++)
		{
			Vector3 spawnVector = new Vector3(GD.RandRange(-radius, radius), GD.RandRange(10, radius), GD.RandRange(-radius, radius));

			// X and Z share one factor, so draws X 4, Z 2 with factor 2.5 give X 10, Z 5.
			float rando = (float)GD.RandRange(-3.0, 3.0);
			spawnVector.X *= rando;
			spawnVector.Z *= rando;
			// Reuse takes the scene from the resource cache after the first load.
			PackedScene n = ResourceLoader.Load<PackedScene>(Node2Spawn, null, ResourceLoader.CacheMode.Reuse);
			var spawnObject = n.Instantiate<RigidBody3D>();
			spawnObject.Position = spawnVector;
			AddChild(spawnObject);
		}
    }
}
