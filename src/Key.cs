/*
 * Spins this node about its own Y axis by a fixed angle each physics tick.
 */
using Godot;

public partial class Key : Emerod
{
    public override void _PhysicsProcess(double delta)
    {
        RotateY(0.05235988f);
    }
}
