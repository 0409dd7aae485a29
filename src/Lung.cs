/*
 * When crossbowShot runs the first time, it stops the breathing sound and animation, plays a choke
 * sound and shrinks all three meshes flat over nine seconds. Once the third mesh finishes, CleanUp
 * plays an audio cue and shows the scene's RoomEnterDoor node.
 */
using Godot;

public partial class Lung : StaticBody3D
{
	[Export] private MeshInstance3D Mesh1;
	[Export] private MeshInstance3D Mesh2;
	[Export] private MeshInstance3D Mesh3;
	[Export] private AnimationPlayer Animation;
	[Export] private AudioStreamPlayer3D Breathing;
	[Export] private AudioStreamPlayer3D Choke;
	private bool shot = false;

	private void crossbowShot()
	{
		if (shot is true) return;
		Breathing.Stop();
		Animation.Stop(false);
		Choke.Play();
		var tween = GetTree().CreateTween();
		// The target uses this body's own X and Y scale for the mesh's X and Z, and sets Y to 0.
		tween.TweenProperty(Mesh1, "scale", new Vector3(Scale.X, 0, Scale.Y), 9);
		var ttween = GetTree().CreateTween();
		ttween.TweenProperty(Mesh2, "scale", new Vector3(Scale.X,0,Scale.Y), 9);
		var tttween = GetTree().CreateTween();
		tttween.TweenProperty(Mesh3, "scale", new Vector3(Scale.X,0,Scale.Y), 9)
		.Finished += CleanUp;
		shot = true;
	}

	private void CleanUp()
	{
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.BlankPlaceholder);
		GetTree().CurrentScene.GetNode<Node3D>("RoomEnterDoor").Visible = true;
	}
}
