/*
 * Fades the mesh to full transparency over ten seconds, then frees it.
 */
using Godot;

public partial class GardenGhost : MeshInstance3D
{
	private void _on_visible()
	{
		Tween tween = GetTree().CreateTween();
		tween.TweenProperty(this,"transparency",1,10);
		tween.Finished += QueueFree;
	}
}
