// Stand-in for Godot's C# API (GodotSharp): physics bodies, shapes, rays, queries and navigation (state only, no simulation). Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using Godot.Collections;

namespace Godot
{
	public class CollisionObject3D : Node3D
	{
		private uint _layer = 1;

		/// <summary>
		/// Always an empty Rid in this stub; Godot returns the object's own physics server RID.
		/// </summary>
		public Rid GetRid() => default;

		/// <summary>
		/// The bit is stored but nothing here reads it, so layers never affect contacts or rays.
		/// There is no range check, unlike Godot, which reports an error outside 1 to 32; here 0
		/// sets the top bit, since C# keeps only the low five bits of a shift count.
		/// </summary>
		public void SetCollisionLayerValue(int layerNumber, bool value)
		{
			uint bit = 1u << (layerNumber - 1);
			_layer = value ? _layer | bit : _layer & ~bit;
		}

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class Area3D : CollisionObject3D
	{
		public bool Monitoring { get; set; } = true;
		public List<Node3D> OverlappingBodies { get; } = new(); // stand-in only: what GetOverlappingBodies reports

		public Array<Node3D> GetOverlappingBodies()
		{
			var a = new Array<Node3D>();
			if (Monitoring) foreach (Node3D b in OverlappingBodies) a.Add(b);
			return a;
		}

		public new class MethodName : CollisionObject3D.MethodName { }
		public new class PropertyName : CollisionObject3D.PropertyName { }
		public new class SignalName : CollisionObject3D.SignalName { }
	}

	public class PhysicsBody3D : CollisionObject3D
	{
		// The step of the physics frame running now (1/60 before the first one).
		internal double PhysicsStep = 1.0 / 60;

		internal override void ProcessInternal(double delta, bool physics) { if (physics) PhysicsStep = delta; }

		public new class MethodName : CollisionObject3D.MethodName { }
		public new class PropertyName : CollisionObject3D.PropertyName { }
		public new class SignalName : CollisionObject3D.SignalName { }
	}

	public class StaticBody3D : PhysicsBody3D
	{
		public new class MethodName : PhysicsBody3D.MethodName { }
		public new class PropertyName : PhysicsBody3D.PropertyName { }
		public new class SignalName : PhysicsBody3D.SignalName { }
	}

	public class RigidBody3D : PhysicsBody3D
	{
		public PhysicsMaterial PhysicsMaterialOverride { get; set; }
		public Vector3 ConstantForce { get; set; }
		public Vector3 ConstantTorque { get; set; }
		public Vector3 LinearVelocity { get; set; }
		public bool ContactMonitor { get; set; }
		public float Mass { get; set; } = 1;
		public int MaxContactsReported { get; set; }

		/// <summary>
		/// Contacts never happen in this stub, so these stay empty and zero even with
		/// ContactMonitor on, unlike Godot.
		/// </summary>
		public Array<Node3D> GetCollidingBodies() => new Array<Node3D>();
		public int GetContactCount() => 0;
		public void ApplyCentralImpulse(Vector3 impulse) => LinearVelocity += impulse / Mass;
		/// <summary>
		/// Godot adds the force to the forces gathered for the next step; here velocity changes at
		/// once by force times step over mass, so 60 units of force on mass 1 at a 1/60 step add 1
		/// to LinearVelocity.
		/// </summary>
		public void ApplyCentralForce(Vector3 force) => LinearVelocity += force * (float)(PhysicsStep / Mass);
		public virtual void _IntegrateForces(PhysicsDirectBodyState3D state) { }

		private PhysicsDirectBodyState3D _state;
		internal Vector3 AngularVelocity;

		// Each physics frame the body hands its state to _IntegrateForces (nothing else moves it).
		internal override void ProcessInternal(double delta, bool physics)
		{
			base.ProcessInternal(delta, physics);
			if (physics) _IntegrateForces(_state ??= new PhysicsDirectBodyState3D { Body = this });
		}

		public new class MethodName : PhysicsBody3D.MethodName { }
		public new class PropertyName : PhysicsBody3D.PropertyName { }
		public new class SignalName : PhysicsBody3D.SignalName { }
	}

	public class VehicleBody3D : RigidBody3D
	{
		public float EngineForce { get; set; }
		public float Steering { get; set; }

		public new class MethodName : RigidBody3D.MethodName { }
		public new class PropertyName : RigidBody3D.PropertyName { }
		public new class SignalName : RigidBody3D.SignalName { }
	}

	public class CharacterBody3D : PhysicsBody3D
	{
		public Vector3 Velocity { get; set; }
		public bool OnFloor { get; set; } // stand-in only: what IsOnFloor reports (there is no floor to find)
		public List<KinematicCollision3D> SlideCollisions { get; } = new(); // stand-in only: what GetSlideCollision reports

		public bool MoveAndSlide()
		{
			// Unlike Godot, nothing is hit or slid along: the body moves in a straight line by
			// velocity times the last physics step (velocity 6 at 1/60 moves 0.1), and the result
			// only reports whether collisions were preset.
			Position += Velocity * (float)PhysicsStep;
			return SlideCollisions.Count > 0;
		}

		public bool IsOnFloor() => OnFloor;
		/// <summary>
		/// Does nothing here; Godot snaps the body down onto a floor.
		/// </summary>
		public void ApplyFloorSnap() { }
		public int GetSlideCollisionCount() => SlideCollisions.Count;
		public KinematicCollision3D GetSlideCollision(int slideIdx) => SlideCollisions[slideIdx];

		public new class MethodName : PhysicsBody3D.MethodName { }
		public new class PropertyName : PhysicsBody3D.PropertyName { }
		public new class SignalName : PhysicsBody3D.SignalName { }
	}

	public class KinematicCollision3D : RefCounted
	{
		public GodotObject Collider { get; set; } // stand-in only
		public Vector3 Normal { get; set; } // stand-in only

		public GodotObject GetCollider(int collisionIndex = 0) => Collider;
		public Vector3 GetNormal(int collisionIndex = 0) => Normal;

		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class CollisionShape3D : Node3D
	{
		public Shape3D Shape { get; set; }
		public bool Disabled { get; set; }

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class Shape3D : Resource
	{
		public float Margin { get; set; } = 0.04f;

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class CapsuleShape3D : Shape3D
	{
		public float Height { get; set; } = 2;

		public new class MethodName : Shape3D.MethodName { }
		public new class PropertyName : Shape3D.PropertyName { }
		public new class SignalName : Shape3D.SignalName { }
	}

	public class ConcavePolygonShape3D : Shape3D
	{
		public new class MethodName : Shape3D.MethodName { }
		public new class PropertyName : Shape3D.PropertyName { }
		public new class SignalName : Shape3D.SignalName { }
	}

	public class ConvexPolygonShape3D : Shape3D
	{
		public new class MethodName : Shape3D.MethodName { }
		public new class PropertyName : Shape3D.PropertyName { }
		public new class SignalName : Shape3D.SignalName { }
	}

	public class PhysicsMaterial : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class RayCast3D : Node3D
	{
		private readonly List<CollisionObject3D> _exceptions = new();
		public Vector3 TargetPosition { get; set; } = new Vector3(0, -1, 0);
		public bool Enabled { get; set; } = true;
		public GodotObject Collider { get; set; } // stand-in only: what the ray hits (nothing unless set)

		public bool IsColliding() => Enabled && Collider != null && !_exceptions.Contains(Collider as CollisionObject3D);
		public GodotObject GetCollider() => IsColliding() ? Collider : null;
		public void AddException(CollisionObject3D node) => _exceptions.Add(node);
		public void ForceRaycastUpdate() { }

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { }
	}

	public class PhysicsDirectBodyState3D : GodotObject
	{
		internal RigidBody3D Body;
		private Vector3 _linear, _angular;

		public Vector3 AngularVelocity { get => Body?.AngularVelocity ?? _angular; set { if (Body != null) Body.AngularVelocity = value; else _angular = value; } }
		public Vector3 LinearVelocity { get => Body?.LinearVelocity ?? _linear; set { if (Body != null) Body.LinearVelocity = value; else _linear = value; } }

		public new class MethodName : GodotObject.MethodName { }
		public new class PropertyName : GodotObject.PropertyName { }
		public new class SignalName : GodotObject.SignalName { }
	}

	public class PhysicsDirectSpaceState3D : GodotObject
	{
		// stand-in only: what a ray hits in a test's world (shapes are not simulated); unset, rays hit nothing.
		public static Func<PhysicsRayQueryParameters3D, Dictionary> RayHits { get; set; }
		public Dictionary IntersectRay(PhysicsRayQueryParameters3D parameters) => RayHits?.Invoke(parameters) ?? new Dictionary();

		public new class MethodName : GodotObject.MethodName { }
		public new class PropertyName : GodotObject.PropertyName { }
		public new class SignalName : GodotObject.SignalName { }
	}

	public class PhysicsRayQueryParameters3D : RefCounted
	{
		public Vector3 From { get; set; }
		public Vector3 To { get; set; }
		public bool HitFromInside { get; set; }
		public uint CollisionMask { get; set; } = uint.MaxValue;

		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class World3D : Resource
	{
		public PhysicsDirectSpaceState3D DirectSpaceState { get; } = new PhysicsDirectSpaceState3D();

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class NavigationAgent3D : Node
	{
		public Vector3 TargetPosition { get; set; }
		public Vector3 Velocity { get; set; }
		public float PathDesiredDistance { get; set; } = 1;
		public float TargetDesiredDistance { get; set; } = 1;

		public Rid GetNavigationMap() => default;
		/// <summary>
		/// No path is built: the target itself is the next point, and MapGetClosestPoint below
		/// likewise gives its point back unchanged instead of a point on the navigation mesh.
		/// </summary>
		public Vector3 GetNextPathPosition() => TargetPosition;

		public bool IsNavigationFinished() =>
			GetParent() is Node3D owner && owner.GlobalPosition.DistanceTo(TargetPosition) <= TargetDesiredDistance;

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { }
	}

	public static class NavigationServer3D
	{
		public delegate void MapChangedEventHandler(Rid map);
		public static GodotObject Singleton { get; } = new GodotObject(); // emits "map_changed"

		public static event MapChangedEventHandler MapChanged { add => Singleton.Connect(SignalName.MapChanged, new Callable(value)); remove => Singleton.Disconnect(SignalName.MapChanged, new Callable(value)); }

		public static Array<Rid> GetMaps() => new Array<Rid>();
		public static Vector3 MapGetClosestPoint(Rid map, Vector3 toPoint) => toPoint;

		public static class SignalName { public static readonly StringName MapChanged = "map_changed"; }
	}
}
