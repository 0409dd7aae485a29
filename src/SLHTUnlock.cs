/*
 * Ground surface that unlocks a warp once: a RigidBody3D in the Ginga group hitting it sets a save
 * flag, plays effects, shows the Warp node and pushes nearby rigid bodies away.
 */
using Godot;

public partial class SLHTUnlock : MeshInstance3D
{
	public override void _Ready()
	{
		if (Flags.array[(int)Flags.Saves.UnlockedHTWarp])
			GetNode<Node3D>("Warp").Visible = true;
    }
	private void _on_body_entered(Node body)
	{
		// The flag check makes the unlock one-shot across saves.
		if (body is RigidBody3D b && !Flags.array[(int)Flags.Saves.UnlockedHTWarp] && body.IsInGroup("Ginga"))
		{
			AudioManager a = GetNode<AudioManager>("/root/AudioManager");
			a.Play((int)AudioManager.Ids.BigExplosion);
            a.Play((int)AudioManager.Ids.hohoho);
            Flags.array[(int)Flags.Saves.UnlockedHTWarp] = true;
            GetNode<GpuParticles3D>("GPUParticles3D").Emitting = true;

			GetNode<Node3D>("Warp").Visible = true;
			//force all warps
			foreach (Node3D body2 in GetNode<Area3D>("Area3D").GetOverlappingBodies())
			{
				if (body2 is RigidBody3D)
				{
					RigidBody3D rb3 = (RigidBody3D)body2;
					// The impulse points from this node toward the body and grows with distance: a
					// body two units away along x gets (40, 0, 0).
					rb3.ApplyCentralImpulse(-(GlobalPosition - rb3.GlobalPosition) * 20);
				}
			}
        }
    }
}
