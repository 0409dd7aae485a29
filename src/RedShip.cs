/*
 * Counts missile hits through its area signal, and the hit that takes hp below zero starts the
 * explode animation and particles. When an animation finishes, cleanup plays sounds, frees the
 * tent's hospital beds, shows the door and disables collision.
 */
using Godot;

public partial class RedShip : MeshInstance3D
{
	[Export] private Node3D tent;
	[Export] private Node3D door;
	private sbyte hp = 3;
	private AnimationPlayer Animation;
	private GpuParticles3D particles;
	private AudioManager Audio;
	public override void _Ready()
	{
		Animation = GetNode<AnimationPlayer>("AnimationPlayer");
		Animation.AnimationFinished += CleanUp;
		particles = GetNode<GpuParticles3D>("GPUParticles3D");
		Audio = GetNode<AudioManager>("/root/AudioManager");
	}
	private void CleanUp(StringName animName)
	{
		Audio.Play((int)AudioManager.Ids.BigExplosion, 1);
		foreach (Node kid in tent.GetChildren(false))
		{
			if (kid is mc_hospital_bed)
			{
				kid.QueueFree();
			}
		}
		door.Visible = true;
		Audio.Play((int)AudioManager.Ids.Crying, 1);
		GetNode<CollisionShape3D>("StaticBody3D/CollisionShape3D").Disabled = true;
	}
	private void _on_area_entered(Node area)
	{
		// The hp >= 0 check ignores hits after the explosion: hp goes 3, 2, 1, 0, and the fourth
		// hit reaches -1 and triggers it.
		if (area is MCMissile && hp >= 0)
		{
			hp--;
			if (hp < 0)
			{
				Animation.Play("explode");
				particles.Emitting = true;
			}
		}
	}
}
