/*
 * Godot 3D node holding a static limit of 100 and a shared counter.
 */
using Godot;

public partial class Entities : Node3D
{    
    public static readonly ushort entitylimit = 100;
    public static short currententities = 0;

    public override void _Ready()
    {
        base._Ready();
    }
}
