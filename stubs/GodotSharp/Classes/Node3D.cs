// Stand-in for Godot's C# API (GodotSharp): Node3D and the 3D visual nodes. Own code, written from the game's callers.
namespace Godot
{
	public class Node3D : Node
	{
		public const long NotificationTransformChanged = 2000;
		private static World3D _world;
		private Vector3 _position, _rotation, _scale = new Vector3(1, 1, 1);

		private Node3D ParentSpatial => TopLevel ? null : GetParent() as Node3D;

		// Declared global first, local last: whatever copies the properties in order (Node.Duplicate) ends with the local values.
		public Transform3D GlobalTransform
		{
			get { Node3D p = ParentSpatial; return p == null ? Transform : p.GlobalTransform * Transform; }
			set { Node3D p = ParentSpatial; Transform = p == null ? value : p.GlobalTransform.AffineInverse() * value; }
		}

		public Basis GlobalBasis
		{
			get => GlobalTransform.Basis;
			set { Transform3D t = GlobalTransform; t.Basis = value; GlobalTransform = t; }
		}

		public Vector3 GlobalPosition
		{
			get => GlobalTransform.Origin;
			set { Transform3D t = GlobalTransform; t.Origin = value; GlobalTransform = t; }
		}

		public Vector3 GlobalRotation
		{
			get => GlobalTransform.Basis.Orthonormalized().GetEuler();
			set { Transform3D t = GlobalTransform; t.Basis = Basis.FromEuler(value) * Basis.FromScale(t.Basis.Scale); GlobalTransform = t; }
		}

		public Transform3D Transform
		{
			get => new Transform3D(Basis, _position);
			// Setting any transform here sends no NotificationTransformChanged, which Godot sends
			// to nodes that enable transform notifications.
			set { Basis = value.Basis; _position = value.Origin; }
		}

		public Basis Basis
		{
			get => Basis.FromEuler(_rotation) * Basis.FromScale(_scale);
			// Stored as Euler rotation and scale, so a sheared basis does not survive the round
			// trip, unlike Godot, which keeps the basis as set.
			set { _scale = value.Scale; _rotation = (value * Basis.FromScale(_scale).Inverse()).Orthonormalized().GetEuler(); }
		}

		public Vector3 Position { get => _position; set => _position = value; }
		public Vector3 Rotation { get => _rotation; set => _rotation = value; }
		public Vector3 RotationDegrees { get => _rotation * (180f / Mathf.Pi); set => _rotation = value * (Mathf.Pi / 180f); }
		public Vector3 Scale { get => _scale; set => _scale = value; }
		public Quaternion Quaternion { get => Quaternion.FromEuler(_rotation); set => _rotation = value.Normalized().GetEuler(); }
		public bool Visible { get; set; } = true;
		public bool TopLevel { get; set; }

		public Vector3 ToGlobal(Vector3 localPoint) => GlobalTransform * localPoint;
		public Vector3 ToLocal(Vector3 globalPoint) => GlobalTransform.AffineInverse() * globalPoint;
		public void RotateY(float angle) => Basis = new Basis(new Vector3(0, 1, 0), angle) * Basis;
		/// <summary>
		/// Returns one World3D shared by every Node3D, created on first call, even outside the
		/// tree; Godot returns the world of the node's viewport.
		/// </summary>
		public World3D GetWorld3D() => _world ??= new World3D();

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { }
	}

	public class VisualInstance3D : Node3D
	{
		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class GeometryInstance3D : VisualInstance3D
	{
		public enum ShadowCastingSetting : long { Off = 0 }
		public ShadowCastingSetting CastShadow { get; set; } = (ShadowCastingSetting)1;
		public Material MaterialOverlay { get; set; }
		public Material MaterialOverride { get; set; }

		public new class MethodName : VisualInstance3D.MethodName { }
		public new class PropertyName : VisualInstance3D.PropertyName { }
		public new class SignalName : VisualInstance3D.SignalName { }
	}

	public class MeshInstance3D : GeometryInstance3D
	{
		private readonly System.Collections.Generic.Dictionary<int, Material> _overrides = new();
		public Mesh Mesh { get; set; }

		public Material GetSurfaceOverrideMaterial(int surface) => _overrides.TryGetValue(surface, out Material m) ? m : null;
		public void SetSurfaceOverrideMaterial(int surface, Material material) => _overrides[surface] = material;
		public Material GetActiveMaterial(int surface) => MaterialOverride ?? GetSurfaceOverrideMaterial(surface) ?? Mesh?.SurfaceGetMaterial(surface);

		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class MultiMeshInstance3D : GeometryInstance3D
	{
		public MultiMesh Multimesh { get; set; }

		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class Camera3D : Node3D
	{
		private static Camera3D _current;
		public float Fov { get; set; } = 75;

		public bool Current
		{
			// One static current camera exists for the whole program in this stub. Godot tracks it
			// per viewport and makes the first camera entering a viewport current, which this stub
			// never does.
			get => _current == this;
			set { if (value) _current = this; else if (_current == this) _current = null; }
		}

		public void MakeCurrent() => Current = true;

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class XRCamera3D : Camera3D
	{
		public new class MethodName : Camera3D.MethodName { }
		public new class PropertyName : Camera3D.PropertyName { }
		public new class SignalName : Camera3D.SignalName { }
	}

	public class Marker3D : Node3D
	{
		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class Skeleton3D : Node3D
	{
		/// <summary>
		/// Empty in this stub, so no bones start simulating, unlike Godot, which starts the
		/// physical bones' ragdoll simulation.
		/// </summary>
		public void PhysicalBonesStartSimulation(Godot.Collections.Array<StringName> bones = null) { }

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class SpringArm3D : Node3D
	{
		private readonly System.Collections.Generic.List<Rid> _excluded = new();
		/// <summary>
		/// Exclusions are only recorded in this stub, which does no collision probing, so the arm
		/// never shortens as Godot's does on a hit.
		/// </summary>
		public void AddExcludedObject(Rid rID) => _excluded.Add(rID);

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class Light3D : VisualInstance3D
	{
		public new class MethodName : VisualInstance3D.MethodName { }
		public new class PropertyName : VisualInstance3D.PropertyName { }
		public new class SignalName : VisualInstance3D.SignalName { }
	}

	public class SpotLight3D : Light3D
	{
		public new class MethodName : Light3D.MethodName { }
		public new class PropertyName : Light3D.PropertyName { }
		public new class SignalName : Light3D.SignalName { }
	}

	public class Decal : VisualInstance3D
	{
		public new class MethodName : VisualInstance3D.MethodName { }
		public new class PropertyName : VisualInstance3D.PropertyName { }
		public new class SignalName : VisualInstance3D.SignalName { }
	}

	public class VisibleOnScreenNotifier3D : VisualInstance3D
	{
		public new class MethodName : VisualInstance3D.MethodName { }
		public new class PropertyName : VisualInstance3D.PropertyName { }
		public new class SignalName : VisualInstance3D.SignalName { }
	}

	public class Label3D : GeometryInstance3D
	{
		public string Text { get; set; } = "";

		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class SpriteBase3D : GeometryInstance3D
	{
		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class Sprite3D : SpriteBase3D
	{
		public new class MethodName : SpriteBase3D.MethodName { }
		public new class PropertyName : SpriteBase3D.PropertyName { }
		public new class SignalName : SpriteBase3D.SignalName { }
	}

	public class GpuParticles3D : GeometryInstance3D
	{
		public Mesh DrawPass1 { get; set; }
		public bool Emitting { get; set; } = true;

		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class CsgShape3D : GeometryInstance3D
	{
		public bool UseCollision { get; set; }

		public new class MethodName : GeometryInstance3D.MethodName { }
		public new class PropertyName : GeometryInstance3D.PropertyName { }
		public new class SignalName : GeometryInstance3D.SignalName { }
	}

	public class CsgCombiner3D : CsgShape3D
	{
		public new class MethodName : CsgShape3D.MethodName { }
		public new class PropertyName : CsgShape3D.PropertyName { }
		public new class SignalName : CsgShape3D.SignalName { }
	}

	public class WorldEnvironment : Node
	{
		public Environment Environment { get; set; }

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { }
	}
}
