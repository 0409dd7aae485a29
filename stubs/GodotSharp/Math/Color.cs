// Stand-in for Godot's C# API (GodotSharp): Color, Colors. Own code, written from the game's callers.
using System;

namespace Godot
{
	public struct Color : IEquatable<Color>
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public Color(float r, float g, float b, float a = 1) { R = r; G = g; B = b; A = a; }

		public static Color operator -(Color left, Color right) =>
			new Color(left.R - right.R, left.G - right.G, left.B - right.B, left.A - right.A);

		public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
		public override readonly bool Equals(object obj) => obj is Color c && Equals(c);
		public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
	}

	public static class Colors
	{
		public static Color Red => new Color(1, 0, 0);
		public static Color Blue => new Color(0, 0, 1);
		public static Color HotPink => new Color(1, 105 / 255f, 180 / 255f);
	}
}
