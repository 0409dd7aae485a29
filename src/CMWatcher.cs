/*
 * Frees this mesh a quarter second after _is_visible runs.
 */
using Godot;
using System;

public partial class CMWatcher : MeshInstance3D
{
	async void _is_visible()
	{
		await ToSignal(GetTree().CreateTimer(.25), SceneTreeTimer.SignalName.Timeout);
		QueueFree();
	}
}
