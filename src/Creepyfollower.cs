/*
 * Every 5 to 15 seconds, places a copy of its hidden mesh behind the player, turned toward them,
 * with a footstep sound.
 */
using Godot;

public partial class Creepyfollower : Node3D
{
	player playa;
	AudioManager Audio;
	MeshInstance3D mesh;
	float i = 0;
	public override void _Ready()
	{
		playa = GetTree().GetFirstNodeInGroup("Player") as player;
		Audio = GetNode<AudioManager>("/root/AudioManager");
		mesh = GetNode<MeshInstance3D>("MeshInstance3D");
		// Frees this node, with all spawned copies, after 100 to 150 seconds.
		GetTree().CreateTimer(GD.RandRange(100, 150)).Timeout += QueueFree;
	}
	public override void _PhysicsProcess(double delta)
	{
		if(i <= 0)
		{
			var mesh3d = mesh.Duplicate() as MeshInstance3D;
			AddChild(mesh3d);
			// Four units along the player model's +Z axis.
			mesh3d.GlobalPosition = playa.GlobalPosition + playa.model.GlobalTransform.Basis.Z * 4;
			var trf = mesh3d.Transform.LookingAt(new Vector3(playa.GlobalPosition.X, mesh3d.GlobalPosition.Y, playa.GlobalPosition.Z));
			mesh3d.RotateY(trf.Basis.GetEuler().Y);
			Audio.Play((int)AudioManager.Ids.Footstep);
			mesh3d.Visible = true;
			// Seconds until the next copy, counted down by delta.
			i = GD.RandRange(5, 15);
		}
        else
        {
			i -= (float)delta;
        }
	}
}
