/*
 * Runs a three-second fuse down each physics frame and then starts the particle effect once. When
 * _on_explode_finished runs, it pushes every rigid body and player overlapping the area away from
 * the shell and frees the shell.
 */
using Godot;

[ScriptPath("res://Scripts/minor/ExplosiveShell.cs")]
public partial class ExplosiveShell : Prop
{
    private float fuse = 3f;
    private Area3D ExplodeArea;
    private GpuParticles3D ExplodeEffect;
    /// <summary>
    /// Keeps Emitting from being set again on each frame after the fuse reaches zero.
    /// </summary>
    private bool done = false;
    public override void _Ready()
    {
        base._Ready();
        ExplodeEffect = GetNode<GpuParticles3D>("Explode");
        ExplodeArea = GetNode<Area3D>("Area3D");

    }
    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);

        if (fuse > 0)
        {
            fuse -= (float)delta;
        }
        else 
        {
            if (!done) { 
                ExplodeEffect.Emitting = true;
                done = true;
            }
        }
    }

    private void _on_explode_finished()
    {
        foreach (Node body in ExplodeArea.GetOverlappingBodies())
        {
            if(body is RigidBody3D) {
                RigidBody3D overlapped = (RigidBody3D)body;
                // The impulse equals (body minus shell) times 10 in local Position, so it grows
                // with distance: a body 2 units away on X gets an impulse of 20.
                overlapped.ApplyCentralImpulse((Position - overlapped.Position) * -10);
            }

            if(body is player player)
            {
                // Players get the same away-from-shell vector through knock rather than a physics
                // impulse.
                player.knock = (Position - player.Position) * -10;
            }
            


        }
        
        QueueFree();


    }
}
