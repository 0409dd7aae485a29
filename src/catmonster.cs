/*
 * BurnToDeath ignites the NPC, screams, and frees it twenty seconds later.
 */
using Godot;

public partial class catmonster : DialogNPC
{
	[Export]
	GpuParticles3D FireParticles;
	void BurnToDeath()
	{
		FireParticles.Emitting=true;
		speed = 5;
		GetNode<AudioStreamPlayer3D>("Scream").Play(0);
        GetTree().CreateTimer(20, false).Timeout += QueueFree;
	}
}
