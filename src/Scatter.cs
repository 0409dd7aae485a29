/*
 * Scatters copies of the MultiMesh's mesh over physics surfaces around this node by casting one
 * vertical ray per instance and placing the instance where the ray hits. _Ready and
 * transform-change notifications call UpdateScatter, which clears old collision children and calls
 * ScatterMesh. ScatterMesh makes sure a MultiMesh exists, picks seeded random points, and filters
 * hits by slope and, optionally, by the vertex colour nearest the hit. FindMesh, GetClosestVertex
 * and the mdts cache serve the vertex-colour filter, and optional StaticBody3D children give the
 * instances collision.
 */
using Godot.Collections;
using Godot;
using System;
using System.Collections.Generic;

[Tool]
public partial class Scatter : MultiMeshInstance3D
{
	/// <summary>
	/// BOX picks a uniform point in the XZ rectangle of ScatterSize, while SPHERE picks a point in
	/// an XZ disc of radius ScatterSize.X/2; neither varies Y, which only sets the ray length.
	/// </summary>
	public enum ScatterType
	{
		BOX,
		SPHERE,
	}

	[Export] public int Count
	{
		get { return _count; }
		set
		{
			_count = value;
		}
	}

	private int _count = 100;

	[Export] public ScatterType Scattertype
	{
		get { return _type; }
		set
		{
			_type = value;
		}
	}

	/// <summary>
	/// A zero vector means the hit normal is used; any other value, normalized, replaces it for
	/// both the slope test and the instance orientation.
	/// </summary>
	[Export] public Vector3 CustomNormal { get; set; } = new Vector3(0, 0, 0);

	private ScatterType _type;

	private float _scaleUniformity = 0;

	/// <summary>
	/// When this is nonzero, each random per-axis scale is multiplied by it, so 0.5 with scale_x
	/// 1.2 gives 0.6; at 0 the random scales are used unchanged.
	/// </summary>
	[Export(PropertyHint.Range, "0,1")] public float ScaleUniformity
	{
		get { return _scaleUniformity; }
		set
		{
			_scaleUniformity = value;
		}
	}

	[Export] public Vector3 ScatterSize { get; set; } = new Vector3(10, 10, 10);
	[Export(PropertyHint.Layers3DPhysics)] public uint CollisionMask { get; set; } = 1;

	[Export] public NodePath MeshInstance
	{
		get { return _path; }
		set
		{
			_path = value;
		}
	}

	private NodePath _path;

	[Export] public Vector3 OffsetPosition { get; set; } = new Vector3(0, 0, 0);
	[Export] public Vector3 OffsetRotation { get; set; } = new Vector3(0, 0, 0);
	[Export] public Vector3 MinRandomSize { get; set; } = new Vector3(0.75f, 0.75f, 0.75f);
	[Export] public Vector3 MaxRandomSize { get; set; } = new Vector3(1.25f, 1.25f, 1.25f);
	[Export] public Vector3 RandomRotation { get; set; } = new Vector3(0, 0, 0);
	/// <summary>
	/// ClusteringAmount is the chance that a point is pulled toward the last unclustered point, and
	/// ClusterDensity sets how far it is pulled.
	/// </summary>
	[Export(PropertyHint.Range, "0,1,0.01")] public float ClusteringAmount { get; set; } = 0f;
	[Export(PropertyHint.Range, "0,1,0.01")] public float ClusterDensity { get; set; } = 0.5f;
	[Export] public bool ClusterOutOfBounds { get; set; } = false;
	[Export] public bool UseAngle { get; set; } = false;
	[Export(PropertyHint.Range, "0,90,1")] public float AngleDegrees { get; set; } = 90f;
	[Export] private bool UseColours = false;
	[Export] public bool UseVertexColors { get; set; } = false;
	/// <summary>
	/// A hit is kept only when the nearest vertex colour is at or below all three channel limits.
	/// </summary>
	[Export(PropertyHint.Range, "0,1,0.01")] public float RChannel { get; set; } = 1f;
	[Export(PropertyHint.Range, "0,1,0.01")] public float GChannel { get; set; } = 1f;
	[Export(PropertyHint.Range, "0,1,0.01")] public float BChannel { get; set; } = 1f;
	[Export] public Vector3 TotalSize { get; set; } = new Vector3(100, 100, 100);
	[Export] private bool FromBottom = false;

	private bool _randomSeed = false;

	[Export] public bool RandomizeSeed
	{
		get { return _randomSeed; }
		set
		{
			_randomSeed = value;
		}
	}

	private int _seed;

	[Export] public int Seed
	{
		get { return _seed; }
		set
		{
			_seed = value;
		}
	}

	[Export] private bool CreateCollision = false;
	private Shape3D meshCollision;
	private Vector3 _lastPos = new Vector3();
	private PhysicsDirectSpaceState3D _space;

	private Random rng = new Random();
	/// <summary>
	/// Holds one MeshDataTool per hit mesh instance, keyed by instance id and built from surface 0,
	/// so each mesh is read only once; entries are never removed.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, MeshDataTool> mdts = new System.Collections.Generic.Dictionary<int, MeshDataTool>();

	public override void _Ready()
	{
		UpdateScatter();
	}

	public override void _Notification(int what)
	{
		if (what == NotificationTransformChanged)
		{
			UpdateScatter();
		}
	}

	/// <summary>
	/// Returns when the node is outside the tree, because scattering needs GetWorld3D. With
	/// CreateCollision set, every child is queued for freeing, not only the bodies made here.
	/// </summary>
	private void UpdateScatter(bool force = false)
	{
		if (!IsInsideTree()) return;
		if (CreateCollision)
		{
			foreach (Node node in GetChildren())
			{
				node.QueueFree();
			}
		}
		ScatterMesh(force);
	}

	private void ScatterMesh(bool force = false)
	{
		// While UseVertexColors is set, only a forced pass scatters.
		if (UseVertexColors && !force) return;

		EnsureHasMultimesh();
		var rids = new Godot.Collections.Array<Rid>();

		// Reseeding on every pass makes the random positions repeat for the same Seed.
		rng = new Random(_seed);

		// Dropping to zero before setting the count discards the previous pass's instance data.
		Multimesh.InstanceCount = 0;
		Multimesh.InstanceCount = _count;

		// Setup collistion
		if (CreateCollision)
		{
			// One trimesh shape is shared by all bodies, so Multimesh.Mesh must be set here.
			meshCollision = Multimesh.Mesh.CreateTrimeshShape();
		}

		for (int i = 0; i < _count; i++)
		{
			Vector3 pos = Vector3.Zero;
			switch(_type) 
			{
				case ScatterType.BOX:
					// With ScatterSize.X of 10 and a draw of 0.25, X becomes 2.5 - 5 = -2.5, so
					// offsets span -5 to 5.
					pos += new Vector3(((float)rng.NextDouble() * ScatterSize.X) - (ScatterSize.X / 2f), 0, ((float)rng.NextDouble() * ScatterSize.Z) - (ScatterSize.Z / 2f));
					break;
				case ScatterType.SPHERE:
				    // This ensures it's equally spawned in the surface of the circle
					float r = Mathf.Sqrt((float)rng.NextDouble()) * (ScatterSize.X /2f);
                    float theta = (float)(rng.NextDouble() * 360f);
					pos += new Vector3(r * Mathf.Cos(theta), 0 , r * Mathf.Sin(theta));
					break;
			}

			Vector3 rayPos = GlobalTransform.Origin + pos;

			var rnd = rng.NextDouble();
			// With _lastPos (0,0,0), rayPos (4,0,0) and density 0.5, the point moves to (2,0,0).
			// Clustered points leave _lastPos alone, so they gather around one anchor. The
			// out-of-bounds branch adds the local offset to the anchor, which can carry points
			// past the area.
			if (rnd <= ClusteringAmount)
			{
				if (ClusterOutOfBounds) rayPos = _lastPos + (pos * (1 - ClusterDensity));
				else rayPos = _lastPos + ((rayPos - _lastPos) * (1 - ClusterDensity));
				
			}
			else _lastPos = rayPos;

			PhysicsDirectSpaceState3D spaceState = GetWorld3D().DirectSpaceState;

			PhysicsRayQueryParameters3D op;
			// The ray spans ScatterSize.Y centred on rayPos, and FromBottom casts it upward
			// instead. HitFromInside lets a ray that starts inside a shape report that shape.
			if (!FromBottom)
			{
				op = new PhysicsRayQueryParameters3D
				{
					From = rayPos + Vector3.Up * (ScatterSize.Y / 2f),
					To = rayPos + Vector3.Down * (ScatterSize.Y / 2f),
					CollisionMask = CollisionMask,
					HitFromInside = true
				};
			}
			else
			{
				op = new PhysicsRayQueryParameters3D
				{
					From = rayPos + Vector3.Down * (ScatterSize.Y / 2f),
					To = rayPos + Vector3.Up * (ScatterSize.Y / 2f),
					CollisionMask = CollisionMask,
					HitFromInside = true
				};
			}

			Dictionary result = spaceState.IntersectRay(op);
			// When there is no hit, no transform is written for this index.
			if (result.Count > 0)
			{
				Vector3 normal = (Vector3)result["normal"];

				if (!CustomNormal.IsEqualApprox(Vector3.Zero))
				{
					normal = CustomNormal.Normalized();
				}

				// The unit normal's vertical part is the cosine of the surface's slope, e.g. 1 on a flat
				// floor and 0 on a wall, so slopes of AngleDegrees or more give that cosine or less.
				float dotA = Math.Abs(normal.Y);

				if (UseAngle && dotA <= Mathf.Cos(Mathf.DegToRad(AngleDegrees)))
				{
					// A rejected instance is parked at the node origin with an identity basis, so
					// the instance count stays at _count.
					Multimesh.SetInstanceTransform(i, new Transform3D(Basis.Identity, Vector3.Zero)); 
					continue;
				}

				Vector3 hitPosition = (Vector3)result["position"];

				if (UseVertexColors)
				{
					var mesh = FindMesh(result["collider"].As<Node>());

					if (mesh is not null)
					{
						var instanceID = mesh.GetInstanceId();
						if(!mdts.ContainsKey((int)instanceID))
						{
							GD.Print("huh");
							var mdt2 = new MeshDataTool();
							mdt2.CreateFromSurface(mesh.Mesh as ArrayMesh, 0);

							mdts[(int) instanceID] = mdt2;
						}
						var mdt = mdts[(int)instanceID];

						// Vertices are offset only by the mesh origin, ignoring its rotation and
						// scale.
						var color = mdt.GetVertexColor(GetClosestVertex(mdt, mesh.GlobalTransform.Origin, (Vector3)result["position"]));

						// With all limits at 1, every colour in the 0 to 1 range passes.
						if (!(color.R <= RChannel && color.G <= GChannel && color.B <= BChannel))
						{
							Multimesh.SetInstanceTransform(i, new Transform3D(Basis.Identity, Vector3.Zero));
							continue;
						}
					} else
					{
						GD.PrintErr(
							"[MultiMeshScatter]: Cannot find mesh for the vertex color check. Make sure the collider has a MeshInstance3D as a parent.");
					}
				}

				//Setup transforms
				Transform3D randomised = new Transform3D();

				// The basis uses the normal as Y, with X and Z taken from cross products with the
				// node's axes, and is orthonormalized so each instance stands along the surface.
				randomised.Basis = new Basis(normal.Cross(GlobalTransform.Basis.Z), normal, GlobalTransform.Basis.X.Cross(normal)).Orthonormalized();

				// These scales come from GD.RandRange, not the seeded rng.
				float scale_x = (float)GD.RandRange(MinRandomSize.X, MaxRandomSize.X);
				float scale_y = (float)GD.RandRange(MinRandomSize.Y, MaxRandomSize.Y);
				float scale_z = (float)GD.RandRange(MinRandomSize.Z, MaxRandomSize.Z);

				randomised.Origin = rayPos + OffsetPosition;

				if (ScaleUniformity != 0f)
				{
					Vector3 newScaleUniformity = new Vector3(scale_x * ScaleUniformity, scale_y * ScaleUniformity, scale_z * ScaleUniformity);
					randomised.Basis = randomised.Basis.Scaled(newScaleUniformity);
				}
				else randomised.Basis = randomised.Basis.Scaled(new Vector3(scale_x, scale_y, scale_z));
				// Each axis gets a random angle between 0 and its RandomRotation value in degrees,
				// applied in the order X, Y, Z.
				randomised.Basis = randomised.Basis.Rotated(Vector3.Right, Mathf.DegToRad((float)rng.NextDouble() * RandomRotation.X));
				randomised.Basis = randomised.Basis.Rotated(Vector3.Up, Mathf.DegToRad((float)rng.NextDouble() * RandomRotation.Y));
				randomised.Basis = randomised.Basis.Rotated(Vector3.Forward, Mathf.DegToRad((float)rng.NextDouble() * RandomRotation.Z));

				// The final origin is the hit point relative to the node's global position, plus
				// OffsetPosition.
				randomised.Origin = hitPosition - GlobalPosition + OffsetPosition;

				if (UseColours)
				{
					// Colours come from GD.Randf, not the seeded rng.
					Multimesh.SetInstanceColor(i, new Color(GD.Randf(), GD.Randf(), GD.Randf(), 1));
				}

				Multimesh.SetInstanceTransform(i, randomised);

				if (CreateCollision)
				{
					// Each body copies the instance's origin, scale and Euler rotation, and the
					// next UpdateScatter frees it.
					StaticBody3D body = new StaticBody3D();
					CollisionShape3D shape = new CollisionShape3D();

					body.Position = randomised.Origin;
					body.Scale = randomised.Basis.Scale;
					body.Rotation = randomised.Basis.GetEuler();
					shape.Shape = meshCollision;

					rids.Add(body.GetRid());
					AddChild(body);
					body.AddChild(shape);
				}
			}
		}
	}

	private void EnsureHasMultimesh()
	{
		if (Multimesh == null)
		{
			// The created MultiMesh stores colours only if UseColours is set at the time it is
			// created.
			Multimesh = new MultiMesh
			{
				TransformFormat = MultiMesh.TransformFormatEnum.Transform3D,
				UseColors = UseColours,
				InstanceCount = 0
			};
		}

		// Turns on vertex-colour-as-albedo for StandardMaterial3D surfaces so that per-instance
		// colours show.
		if (Multimesh.Mesh != null && UseColours)
		{
			var mesh = Multimesh.Mesh;
			for (var i = 0; i < mesh.GetSurfaceCount(); i++)
			{
				if (mesh.SurfaceGetMaterial(i) is StandardMaterial3D standardMaterial3D)
				{
					standardMaterial3D.VertexColorUseAsAlbedo = true;
					mesh.SurfaceSetMaterial(i, standardMaterial3D);
				}
			}
		}
	}

	/// <summary>
	/// Scans every vertex linearly and returns -1 when the mesh has no vertices.
	/// </summary>
	private int GetClosestVertex(MeshDataTool mdt, Vector3 meshPos, Vector3 hitPos)
	{
		int closestVertexIndex = -1;
		float closestDistance = float.MaxValue;

		for (var i = 0; i < mdt.GetVertexCount(); i++)
		{
			var vertex = mdt.GetVertex(i);
			var distance = (meshPos + vertex).DistanceTo(hitPos);

			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestVertexIndex = i;
			}
		}

		return closestVertexIndex;
	}

	/// <summary>
	/// Walks up from the collider itself to the first MeshInstance3D, returning null when no
	/// ancestor is one.
	/// </summary>
	private MeshInstance3D FindMesh(Node node)
	{
		while (node != null && node is not MeshInstance3D)
		{
			node = node.GetParent();
		}

		return node as MeshInstance3D;

	}
}
