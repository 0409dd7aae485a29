// Stand-in for Godot's C# API (GodotSharp): AnimationMixer and AnimationPlayer (they record what they play; no tracks exist, so a play ends on the player's next processed frame in the tree). Own code, written from the game's callers.
namespace Godot
{
	public class AnimationMixer : Node
	{
		public delegate void AnimationFinishedEventHandler(StringName animName);

		public event AnimationFinishedEventHandler AnimationFinished { add => Connect(SignalName.AnimationFinished, new Callable(value)); remove => Disconnect(SignalName.AnimationFinished, new Callable(value)); }

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName AnimationFinished = "animation_finished"; }
	}

	public class AnimationPlayer : AnimationMixer
	{
		private bool _playing;
		private string _assigned = "";
		public float SpeedScale { get; set; } = 1;
		public string CurrentAnimation => _playing ? _assigned : ""; // stand-in only (read by tests)

		public bool IsPlaying() => _playing;
		public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1, bool fromEnd = false) => Start(name);
		public void PlayBackwards(StringName name = null, double customBlend = -1) => Start(name);
		public void Stop(bool keepState = false) => _playing = false;

		private void Start(StringName name)
		{
			if (name != null && !name.IsEmpty) _assigned = name;
			_playing = true;
		}

		internal override void ProcessInternal(double delta, bool physics)
		{
			if (physics || !_playing) return;
			_playing = false;
			EmitSignal(SignalName.AnimationFinished, (StringName)_assigned);
		}

		public new class MethodName : AnimationMixer.MethodName { }
		public new class PropertyName : AnimationMixer.PropertyName { }
		public new class SignalName : AnimationMixer.SignalName { }
	}
}
