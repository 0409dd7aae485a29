/*
 * Links a placed coaster point to the previous point and shows a rope between them. Bodies that
 * enter are tweened back to that previous position. Each point frees itself after 120 seconds.
 */
using Godot;
using System;

public partial class CoasterNode : Area3D
{
    public Vector3 previous;
    private VerletRope4.VerletRope rope;
    private Marker3D marker;

    public override void _Ready()
    {
        GetTree().CreateTimer(120, true, false, false).Timeout += QueueFree;
        marker = GetNode<Marker3D>("Marker3D");
        rope = GetNode<VerletRope4.VerletRope>("VerletRope");
        // A link longer than 20 units is dropped and this point becomes a chain start.
        if (GlobalPosition.DistanceTo(previous) > 20f)
        {
            previous = Vector3.Zero;
            return;
        }
        // A zero previous position marks a chain start, which draws no rope and moves nothing.
        if(previous != Vector3.Zero)
        {
            DrawConnection();
        }
    }
    private void _on_body_entered(Node body)
    {
        if (body is CharacterBody3D|| body is RigidBody3D)
        {
            if (body.IsInGroup("CoasterExclude")) { return; }
            if (previous != Vector3.Zero)
            {
                Transport((PhysicsBody3D)body);
            }
        }
    }
    public void DrawConnection()
    {
        marker.GlobalPosition = previous;
        rope.Visible = true;
    }
    private async void Transport(PhysicsBody3D victim)
    {
        var tween = GetTree().CreateTween();
        // Moves the body to the previous point over 2 seconds. After that, a CharacterBody3D's
        // velocity is zeroed so it does not keep its old motion.
        tween.TweenProperty(victim, "global_position", previous, 2);
        await ToSignal(tween, Tween.SignalName.Finished);
        if (victim is CharacterBody3D)
        {
            (victim as CharacterBody3D).Velocity = Vector3.Zero;
        }
    }
}
