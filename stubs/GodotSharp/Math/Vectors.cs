// Stand-in for Godot's C# API (GodotSharp): Vector2, Vector2I, Vector3, Vector3I. Own code, written from the game's callers.
using System;
using System.Globalization;

namespace Godot
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y) { X = x; Y = y; }

		public static Vector2 Zero => new Vector2(0, 0);
		public static Vector2 One => new Vector2(1, 1);

		public readonly float Length() => MathF.Sqrt(X * X + Y * Y);
		public readonly float Angle() => MathF.Atan2(Y, X);
		public readonly Vector2 Normalized()
		{
			float l = Length();
			return l == 0 ? Zero : new Vector2(X / l, Y / l);
		}

		public static Vector2 operator +(Vector2 left, Vector2 right) => new Vector2(left.X + right.X, left.Y + right.Y);
		public static Vector2 operator -(Vector2 left, Vector2 right) => new Vector2(left.X - right.X, left.Y - right.Y);
		public static Vector2 operator *(Vector2 left, Vector2 right) => new Vector2(left.X * right.X, left.Y * right.Y);
		public static Vector2 operator *(Vector2 vec, float scale) => new Vector2(vec.X * scale, vec.Y * scale);
		public static Vector2 operator /(Vector2 vec, float divisor) => new Vector2(vec.X / divisor, vec.Y / divisor);
		public static bool operator ==(Vector2 left, Vector2 right) => left.Equals(right);
		public static bool operator !=(Vector2 left, Vector2 right) => !left.Equals(right);

		public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
		public override readonly bool Equals(object obj) => obj is Vector2 v && Equals(v);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y);
	}

	public struct Vector2I : IEquatable<Vector2I>
	{
		public int X;
		public int Y;

		public Vector2I(int x, int y) { X = x; Y = y; }

		public static Vector2I One => new Vector2I(1, 1);

		public static Vector2I operator *(Vector2I vec, int scale) => new Vector2I(vec.X * scale, vec.Y * scale);
		public static explicit operator Vector2I(Vector2 value) => new Vector2I((int)value.X, (int)value.Y);
		public static implicit operator Vector2(Vector2I value) => new Vector2(value.X, value.Y);
		public static bool operator ==(Vector2I left, Vector2I right) => left.Equals(right);
		public static bool operator !=(Vector2I left, Vector2I right) => !left.Equals(right);

		public readonly bool Equals(Vector2I other) => X == other.X && Y == other.Y;
		public override readonly bool Equals(object obj) => obj is Vector2I v && Equals(v);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y);
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

		public static Vector3 Zero => new Vector3(0, 0, 0);
		public static Vector3 One => new Vector3(1, 1, 1);
		public static Vector3 Up => new Vector3(0, 1, 0);
		public static Vector3 Down => new Vector3(0, -1, 0);
		public static Vector3 Right => new Vector3(1, 0, 0);
		public static Vector3 Forward => new Vector3(0, 0, -1);

		public readonly float Length() => MathF.Sqrt(LengthSquared());
		public readonly float LengthSquared() => X * X + Y * Y + Z * Z;
		public readonly float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
		public readonly Vector3 Cross(Vector3 with) =>
			new Vector3(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
		public readonly Vector3 Abs() => new Vector3(MathF.Abs(X), MathF.Abs(Y), MathF.Abs(Z));

		public readonly Vector3 Normalized()
		{
			float l = Length();
			return l == 0 ? Zero : this / l;
		}

		public readonly float DistanceTo(Vector3 to) => (to - this).Length();
		public readonly float DistanceSquaredTo(Vector3 to) => (to - this).LengthSquared();
		public readonly Vector3 DirectionTo(Vector3 to) => (to - this).Normalized();
		public readonly Vector3 Lerp(Vector3 to, float weight) => this + (to - this) * weight;

		public readonly Vector3 MoveToward(Vector3 to, float delta)
		{
			Vector3 d = to - this;
			float l = d.Length();
			return l <= delta || l < Mathf.Epsilon ? to : this + d / l * delta;
		}

		// Turns this vector about the (normalized) axis by angle radians, right-handed.
		public readonly Vector3 Rotated(Vector3 axis, float angle) => new Basis(axis, angle) * this;

		public readonly bool IsEqualApprox(Vector3 other) =>
			Mathf.IsEqualApprox(X, other.X) && Mathf.IsEqualApprox(Y, other.Y) && Mathf.IsEqualApprox(Z, other.Z);

		public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		public static Vector3 operator -(Vector3 vec) => new Vector3(-vec.X, -vec.Y, -vec.Z);
		public static Vector3 operator *(Vector3 left, Vector3 right) => new Vector3(left.X * right.X, left.Y * right.Y, left.Z * right.Z);
		public static Vector3 operator *(Vector3 vec, float scale) => new Vector3(vec.X * scale, vec.Y * scale, vec.Z * scale);
		public static Vector3 operator *(float scale, Vector3 vec) => vec * scale;
		public static Vector3 operator /(Vector3 vec, float divisor) => new Vector3(vec.X / divisor, vec.Y / divisor, vec.Z / divisor);
		public static bool operator ==(Vector3 left, Vector3 right) => left.Equals(right);
		public static bool operator !=(Vector3 left, Vector3 right) => !left.Equals(right);

		// Ordered by X, then Y, then Z.
		public static bool operator <(Vector3 left, Vector3 right) =>
			left.X != right.X ? left.X < right.X : left.Y != right.Y ? left.Y < right.Y : left.Z < right.Z;
		public static bool operator >(Vector3 left, Vector3 right) =>
			left.X != right.X ? left.X > right.X : left.Y != right.Y ? left.Y > right.Y : left.Z > right.Z;

		public readonly bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
		public override readonly bool Equals(object obj) => obj is Vector3 v && Equals(v);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);

		public override readonly string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
	}

	public struct Vector3I : IEquatable<Vector3I>
	{
		public int X;
		public int Y;
		public int Z;

		public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }

		public static implicit operator Vector3(Vector3I value) => new Vector3(value.X, value.Y, value.Z);

		public readonly bool Equals(Vector3I other) => X == other.X && Y == other.Y && Z == other.Z;
		public override readonly bool Equals(object obj) => obj is Vector3I v && Equals(v);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
	}
}
