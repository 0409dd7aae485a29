/*
 * Spins about its Y axis at speed radians per second, also in the editor.
 */
using Godot;

[Tool]
public partial class RotateY : Node3D
{
    [Export] private float speed = 1;
    public override void _PhysicsProcess(double delta)
    {
        RotateY((float)delta * speed);
    }
}
