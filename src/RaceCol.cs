/*
 * Spins each physics tick, and when a RaceCar enters during a running race it emits a signal that
 * its parent race counts as a point, then removes itself.
 */
using Godot;

public partial class RaceCol : Area3D
{
    private race Race;

    [Signal]
    public delegate void RaceColCollectedEventHandler();

    public override void _Ready()
    {
        Race = (race)GetParent();
    }
    void _on_body_entered(Node3D body)
    {
        if (body.IsInGroup("RaceCar") && Race.racin)
        {
            EmitSignal(SignalName.RaceColCollected);
            QueueFree();
        }
    }
    public override void _PhysicsProcess(double delta)
    {
        // Three degrees per tick, converted to radians.
        RotateY(3 * (Mathf.Pi / 180));
    }
}
