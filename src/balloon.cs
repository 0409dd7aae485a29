/*
 * When shot by a crossbow, the balloon emits balloonPopped, plays the pop sound and frees itself;
 * the audio node is cached in _Ready.
 */
using Godot;


public partial class balloon : Area3D
{
	private AudioManager audio;
	public override void _Ready()
	{
		audio = GetNode<AudioManager>("/root/AudioManager");
	}
	[Signal]
	public delegate void balloonPoppedEventHandler();
	public void crossbowShot(){
		EmitSignal("balloonPopped");
		audio.Play((int)AudioManager.Ids.pop);
		QueueFree();
	}
}
