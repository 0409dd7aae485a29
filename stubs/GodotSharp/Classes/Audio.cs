// Stand-in for Godot's C# API (GodotSharp): audio streams and players (they record what they play; nothing is heard). Own code, written from the game's callers.
using System;

namespace Godot
{
	public class AudioStream : Resource
	{
		public double Length { get; set; } // stand-in only: seconds a play lasts (0, a blank stream: it ends on the next frame)
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public static class AudioServer
	{
		public static float PlaybackSpeedScale { get; set; } = 1;
	}

	// A blank stream has no length: a play ends (Finished) on the player's next processed frame in the tree.
	public class AudioStreamPlayer : Node
	{
		private float _position;
		private bool _paused;
		public AudioStream Stream { get; set; }
		public bool StreamPaused { get => _paused && Playing; set => _paused = value && Playing; } // belongs to the playback: with none it reads false and is not kept
		public float PitchScale { get; set; } = 1;
		public float VolumeDb { get; set; }
		public float VolumeLinear { get => MathF.Pow(10, VolumeDb / 20); set => VolumeDb = 20 * MathF.Log10(value); }
		public bool Playing { get; set; }

		public event Action Finished { add => Connect(SignalName.Finished, new Callable(value)); remove => Disconnect(SignalName.Finished, new Callable(value)); }

		public void Play(float fromPosition = 0) { Playing = true; _position = fromPosition; _paused = false; }
		public void Stop() { Playing = false; _position = 0; }
		public void Seek(float toPosition) => _position = toPosition;
		public float GetPlaybackPosition() => _position;

		internal override void ProcessInternal(double delta, bool physics)
		{
			if (physics || !Playing || StreamPaused) return;
			if ((_position += (float)delta) < (Stream?.Length ?? 0)) return;
			Playing = false;
			EmitSignal(SignalName.Finished);
		}

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName Finished = "finished"; }
	}

	public class AudioStreamPlayer3D : Node3D
	{
		public AudioStream Stream { get; set; }
		public float PitchScale { get; set; } = 1;
		public float VolumeDb { get; set; }
		public float VolumeLinear { get => MathF.Pow(10, VolumeDb / 20); set => VolumeDb = 20 * MathF.Log10(value); }
		public bool Playing { get; set; }

		public event Action Finished { add => Connect(SignalName.Finished, new Callable(value)); remove => Disconnect(SignalName.Finished, new Callable(value)); }

		public void Play(float fromPosition = 0) => Playing = true;
		public void Stop() => Playing = false;

		internal override void ProcessInternal(double delta, bool physics)
		{
			if (physics || !Playing) return;
			Playing = false;
			EmitSignal(SignalName.Finished);
		}

		public new class MethodName : Node3D.MethodName { }
		public new class PropertyName : Node3D.PropertyName { }
		public new class SignalName : Node3D.SignalName { public static readonly StringName Finished = "finished"; }
	}
}
