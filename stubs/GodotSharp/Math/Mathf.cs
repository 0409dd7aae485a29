// Stand-in for Godot's C# API (GodotSharp): Mathf. Own code, written from the game's callers.
using System;

namespace Godot
{
	public static class Mathf
	{
		public const float Pi = MathF.PI;
		public const float Tau = 2 * MathF.PI;
		public const float Epsilon = 1e-06f;

		public static float Abs(float s) => MathF.Abs(s);
		public static float Sqrt(float s) => MathF.Sqrt(s);
		public static float Sin(float s) => MathF.Sin(s);
		public static float Cos(float s) => MathF.Cos(s);
		public static float DegToRad(float deg) => deg * (Pi / 180);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

		public static bool IsZeroApprox(float s) => MathF.Abs(s) < Epsilon;

		// Equal within Epsilon, relative to the size of a (at least Epsilon absolute).
		public static bool IsEqualApprox(float a, float b) =>
			a == b || MathF.Abs(a - b) < MathF.Max(Epsilon, Epsilon * MathF.Abs(a));

		public static double MoveToward(double from, double to, double delta) =>
			Math.Abs(to - from) <= delta ? to : from + Math.Sign(to - from) * delta;

		// Turns from toward to by the shorter way round, weight of the way.
		public static float LerpAngle(float from, float to, float weight)
		{
			float diff = (to - from) % Tau;
			float shortest = (2 * diff) % Tau - diff;
			return from + shortest * weight;
		}

		// Decibels of a linear volume (1 -> 0 dB, 0 -> -infinity).
		public static float LinearToDb(float linear) => 20 * MathF.Log10(linear);

		// value brought into [min, max) by whole periods of (max - min).
		public static float Wrap(float value, float min, float max)
		{
			float range = max - min;
			if (IsZeroApprox(range))
				return min;
			float r = value - range * MathF.Floor((value - min) / range);
			return IsEqualApprox(r, max) ? min : r;
		}
	}
}
