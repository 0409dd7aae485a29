// Stand-in for Godot's C# API (GodotSharp): Rect2, Rect2I, Rid, Projection. Own code, written from the game's callers.
using System;
using System.Threading;

namespace Godot
{
	public struct Rect2 : IEquatable<Rect2>
	{
		public Vector2 Position;
		public Vector2 Size;

		public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }

		public readonly bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
		public override readonly bool Equals(object obj) => obj is Rect2 r && Equals(r);
		public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
	}

	public struct Rect2I : IEquatable<Rect2I>
	{
		public Vector2I Position;
		public Vector2I Size;

		public Rect2I(Vector2I position, int width, int height) { Position = position; Size = new Vector2I(width, height); }

		public readonly bool Equals(Rect2I other) => Position == other.Position && Size == other.Size;
		public override readonly bool Equals(object obj) => obj is Rect2I r && Equals(r);
		public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
	}

	// A handle to an engine-side resource; 0 is the invalid (default) one.
	public readonly struct Rid : IEquatable<Rid>
	{
		private static long _last;

		public ulong Id { get; }

		private Rid(ulong id) { Id = id; }

		// stand-in only: a new, valid, unique handle.
		internal static Rid Create() => new Rid((ulong)Interlocked.Increment(ref _last));

		public bool Equals(Rid other) => Id == other.Id;
		public override bool Equals(object obj) => obj is Rid r && Equals(r);
		public override int GetHashCode() => Id.GetHashCode();
		public override string ToString() => $"RID({Id})";
	}

	// Only named by a `using static` in the game; no members are used.
	public struct Projection { }
}
