/*
 * Frees this mesh when the audio-finished handler runs.
 */
using Godot;

public partial class CameraEvent : MeshInstance3D
{
	void _on_audio_finished()
	{
		QueueFree();
	}
}
