// Stand-in for Godot's C# API (GodotSharp): Transform3D. Own code, written from the game's callers.
using System;

namespace Godot
{
	public struct Transform3D : IEquatable<Transform3D>
	{
		public Basis Basis;
		public Vector3 Origin;

		public Transform3D(Basis basis, Vector3 origin) { Basis = basis; Origin = origin; }

		public readonly Transform3D AffineInverse()
		{
			Basis inv = Basis.Inverse();
			return new Transform3D(inv, inv * -Origin);
		}

		// Same origin; the basis (no scale) turns its -Z axis (or +Z with useModelFront) toward target, +Y toward up.
		public readonly Transform3D LookingAt(Vector3 target, Vector3 up) => LookingAt(target, up, false);

		public readonly Transform3D LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
		{
			Vector3 z = (target - Origin).Normalized();
			if (!useModelFront)
				z = -z;
			Vector3 x = (up ?? Vector3.Up).Cross(z).Normalized();
			Vector3 y = z.Cross(x);
			return new Transform3D(new Basis(x, y, z), Origin);
		}

		public static Transform3D operator *(Transform3D left, Transform3D right) =>
			new Transform3D(left.Basis * right.Basis, left * right.Origin);
		public static Vector3 operator *(Transform3D transform, Vector3 vector) => transform.Basis * vector + transform.Origin;

		public readonly bool Equals(Transform3D other) => Basis == other.Basis && Origin == other.Origin;
		public override readonly bool Equals(object obj) => obj is Transform3D t && Equals(t);
		public override readonly int GetHashCode() => HashCode.Combine(Basis, Origin);
	}
}
