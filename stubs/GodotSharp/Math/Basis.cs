// Stand-in for Godot's C# API (GodotSharp): Basis, Quaternion, EulerOrder. Own code, written from the game's callers.
using System;

namespace Godot
{
	public enum EulerOrder : long
	{
		Xyz = 0,
		Xzy = 1,
		Yxz = 2,
		Yzx = 3,
		Zxy = 4,
		Zyx = 5
	}

	// A 3x3 matrix kept as its three column vectors X, Y, Z (the local axes); it acts on column vectors.
	public struct Basis : IEquatable<Basis>
	{
		public Vector3 X { readonly get; set; }
		public Vector3 Y { readonly get; set; }
		public Vector3 Z { readonly get; set; }

		public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { X = column0; Y = column1; Z = column2; }

		// Rotation of angle radians about the normalized axis (right-handed).
		public Basis(Vector3 axis, float angle)
		{
			float c = MathF.Cos(angle), s = MathF.Sin(angle), t = 1 - c;
			float x = axis.X, y = axis.Y, z = axis.Z;
			X = new Vector3(c + x * x * t, x * y * t + z * s, x * z * t - y * s);
			Y = new Vector3(x * y * t - z * s, c + y * y * t, y * z * t + x * s);
			Z = new Vector3(x * z * t + y * s, y * z * t - x * s, c + z * z * t);
		}

		public Basis(Quaternion q)
		{
			float s = 2 / (q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
			float xx = q.X * q.X * s, yy = q.Y * q.Y * s, zz = q.Z * q.Z * s;
			float xy = q.X * q.Y * s, xz = q.X * q.Z * s, yz = q.Y * q.Z * s;
			float wx = q.W * q.X * s, wy = q.W * q.Y * s, wz = q.W * q.Z * s;
			X = new Vector3(1 - yy - zz, xy + wz, xz - wy);
			Y = new Vector3(xy - wz, 1 - xx - zz, yz + wx);
			Z = new Vector3(xz + wy, yz - wx, 1 - xx - yy);
		}

		public static Basis Identity => new Basis(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

		public static Basis FromScale(Vector3 scale) =>
			new Basis(new Vector3(scale.X, 0, 0), new Vector3(0, scale.Y, 0), new Vector3(0, 0, scale.Z));

		// The letters of the order name are the factors from left to right: Yxz is Ry * Rx * Rz (Z applied first).
		public static Basis FromEuler(Vector3 euler, EulerOrder order = EulerOrder.Yxz)
		{
			Basis rx = new Basis(new Vector3(1, 0, 0), euler.X);
			Basis ry = new Basis(new Vector3(0, 1, 0), euler.Y);
			Basis rz = new Basis(new Vector3(0, 0, 1), euler.Z);
			switch (order)
			{
				case EulerOrder.Xyz: return rx * ry * rz;
				case EulerOrder.Xzy: return rx * rz * ry;
				case EulerOrder.Yzx: return ry * rz * rx;
				case EulerOrder.Zxy: return rz * rx * ry;
				case EulerOrder.Zyx: return rz * ry * rx;
				default: return ry * rx * rz;
			}
		}

		// Angles (radians) such that FromEuler(result, order) gives this basis (without scale).
		public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
		{
			if (order != EulerOrder.Yxz)
				throw new NotSupportedException("stand-in: only EulerOrder.Yxz is supported");
			// For Ry*Rx*Rz: row1col2 = -sin x, row0col2 = sin y cos x, row2col2 = cos y cos x,
			// row1col0 = cos x sin z, row1col1 = cos x cos z.
			float m12 = Z.Y;
			if (MathF.Abs(m12) < 1 - Mathf.Epsilon)
				return new Vector3(MathF.Asin(-m12), MathF.Atan2(Z.X, Z.Z), MathF.Atan2(X.Y, Y.Y));
			// Gimbal lock (x = -+90 degrees): take z = 0, then row2col0 = -sin y, row0col0 = cos y.
			return new Vector3(m12 > 0 ? -Mathf.Pi / 2 : Mathf.Pi / 2, MathF.Atan2(-X.Z, X.X), 0);
		}

		public readonly Vector3 Scale => new Vector3(X.Length(), Y.Length(), Z.Length()) * (Determinant() < 0 ? -1 : 1);

		public readonly float Determinant() => X.Dot(Y.Cross(Z));

		public readonly Basis Transposed() =>
			new Basis(new Vector3(X.X, Y.X, Z.X), new Vector3(X.Y, Y.Y, Z.Y), new Vector3(X.Z, Y.Z, Z.Z));

		public readonly Basis Inverse()
		{
			float det = Determinant();
			// The rows of the inverse are the cross products of the columns over the determinant.
			return new Basis(Y.Cross(Z) / det, Z.Cross(X) / det, X.Cross(Y) / det).Transposed();
		}

		public readonly Basis Orthonormalized()
		{
			Vector3 x = X.Normalized();
			Vector3 y = (Y - x * x.Dot(Y)).Normalized();
			Vector3 z = (Z - x * x.Dot(Z) - y * y.Dot(Z)).Normalized();
			return new Basis(x, y, z);
		}

		// Scale applied in the parent frame (FromScale(scale) * this).
		public readonly Basis Scaled(Vector3 scale) => new Basis(X * scale, Y * scale, Z * scale);

		// Rotation applied in the parent frame (new Basis(axis, angle) * this).
		public readonly Basis Rotated(Vector3 axis, float angle) => new Basis(axis, angle) * this;

		public readonly Quaternion GetRotationQuaternion()
		{
			Basis m = Orthonormalized();
			if (m.Determinant() < 0)
				m = new Basis(-m.X, -m.Y, -m.Z);
			return m.ToQuaternion();
		}

		// Expects a pure rotation.
		private readonly Quaternion ToQuaternion()
		{
			float m00 = X.X, m11 = Y.Y, m22 = Z.Z;
			float trace = m00 + m11 + m22;
			if (trace > 0)
			{
				float s = MathF.Sqrt(trace + 1) * 2;
				return new Quaternion((Y.Z - Z.Y) / s, (Z.X - X.Z) / s, (X.Y - Y.X) / s, s / 4);
			}
			if (m00 >= m11 && m00 >= m22)
			{
				float s = MathF.Sqrt(1 + m00 - m11 - m22) * 2;
				return new Quaternion(s / 4, (Y.X + X.Y) / s, (Z.X + X.Z) / s, (Y.Z - Z.Y) / s);
			}
			if (m11 >= m22)
			{
				float s = MathF.Sqrt(1 + m11 - m00 - m22) * 2;
				return new Quaternion((Y.X + X.Y) / s, s / 4, (Z.Y + Y.Z) / s, (Z.X - X.Z) / s);
			}
			{
				float s = MathF.Sqrt(1 + m22 - m00 - m11) * 2;
				return new Quaternion((Z.X + X.Z) / s, (Z.Y + Y.Z) / s, s / 4, (X.Y - Y.X) / s);
			}
		}

		public static Vector3 operator *(Basis basis, Vector3 vector) => basis.X * vector.X + basis.Y * vector.Y + basis.Z * vector.Z;
		public static Basis operator *(Basis left, Basis right) => new Basis(left * right.X, left * right.Y, left * right.Z);
		public static bool operator ==(Basis left, Basis right) => left.Equals(right);
		public static bool operator !=(Basis left, Basis right) => !left.Equals(right);

		public readonly bool Equals(Basis other) => X == other.X && Y == other.Y && Z == other.Z;
		public override readonly bool Equals(object obj) => obj is Basis b && Equals(b);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
	}

	public struct Quaternion : IEquatable<Quaternion>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

		public static Quaternion FromEuler(Vector3 eulerYXZ) => Basis.FromEuler(eulerYXZ).GetRotationQuaternion();
		public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz) => new Basis(this).GetEuler(order);

		public readonly float Length() => MathF.Sqrt(Dot(this));
		public readonly float Dot(Quaternion b) => X * b.X + Y * b.Y + Z * b.Z + W * b.W;
		public readonly Quaternion Normalized()
		{
			float l = Length();
			return new Quaternion(X / l, Y / l, Z / l, W / l);
		}

		// Shortest-path spherical interpolation between unit quaternions.
		public readonly Quaternion Slerp(Quaternion to, float weight)
		{
			float cos = Dot(to);
			if (cos < 0) { cos = -cos; to = new Quaternion(-to.X, -to.Y, -to.Z, -to.W); }
			float a, b;
			if (1 - cos > Mathf.Epsilon)
			{
				float omega = MathF.Acos(cos), sin = MathF.Sin(omega);
				a = MathF.Sin((1 - weight) * omega) / sin;
				b = MathF.Sin(weight * omega) / sin;
			}
			else { a = 1 - weight; b = weight; }
			return new Quaternion(a * X + b * to.X, a * Y + b * to.Y, a * Z + b * to.Z, a * W + b * to.W);
		}

		public readonly bool Equals(Quaternion other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;
		public override readonly bool Equals(object obj) => obj is Quaternion q && Equals(q);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z, W);
	}
}
