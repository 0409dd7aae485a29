/*
 * Moves a fish at constant speed toward a direction held in TargetPosition. With wander on, it
 * picks a random horizontal offset every four seconds; with wander off, it aims at NodeToFollow
 * every frame. It turns smoothly toward its velocity and plays swim or Idle based on speed, with
 * speed and the movement threshold both scaled by the node's X scale.
 */
using Godot;

[ScriptPath("res://Scripts/minor/Fish.cs")]
public partial class Fish : CharacterBody3D
{
    /// <summary>
    /// Seconds left until the next wander target, counted down in _PhysicsProcess.
    /// </summary>
    private float i;
    private Vector3 nextLocale = Vector3.Zero;
    private Vector3 TargetPosition;
    [Export]
    private bool wander = true;
    [Export]
    private float speed = 2f;
    [Export]
    private float nradius = 5f;
    [Export]
    private Node3D NodeToFollow;
    [Export]
    protected AnimationPlayer AP;

    public override void _Ready()
    {
        MeshInstance3D smesh = GetNode<MeshInstance3D>("fish/Armature/Skeleton3D/Sardinicus");
        // The materials are duplicated so that the random colours change only this fish and not
        // the mesh's shared materials.
        StandardMaterial3D mat1 = smesh.Mesh.SurfaceGetMaterial(0).Duplicate() as StandardMaterial3D;
        StandardMaterial3D mat2 = smesh.Mesh.SurfaceGetMaterial(1).Duplicate() as StandardMaterial3D;
        mat1.AlbedoColor = new Color((float)GD.RandRange(0, 1), (float)GD.RandRange(0, 1), (float)GD.RandRange(0, 1), 1f);
        mat2.AlbedoColor = new Color((float)GD.RandRange(0, 1), (float)GD.RandRange(0, 1), (float)GD.RandRange(0, 1), 1f);
        smesh.SetSurfaceOverrideMaterial(0, mat1);
        smesh.SetSurfaceOverrideMaterial(1, mat2);

        // At a scale of 2, speed becomes 4 and the isMoving threshold becomes 1.
        speed *= this.Scale.X;


    }

    public override void _PhysicsProcess(double delta)
    {
        Wander(delta);

        if (i > 0)
        {
            i -= (float)delta;
        }
    }

    private void Wander(double delta)
    {
        if (i <= 0 && wander)
        {
            _on_target();
            // With i at 4, a new target comes about every four seconds, since _PhysicsProcess
            // subtracts delta after Wander.
            i = 4;


        }
        else if(!wander)
        {
            _on_target();
        }

        // TargetPosition is used as a direction, not a point, so normalizing keeps the speed fixed
        // whatever its length.
        Velocity = TargetPosition.Normalized() * speed;

        Animate();

        // Velocity (0,0,-2) gives direction (2,0), whose angle is 0, so the yaw is derived from
        // the horizontal velocity only.
        Vector2 direction = new Vector2(-Velocity.Z, -Velocity.X);

        Vector3 Orientation = Rotation;
        // Each frame covers 3·delta of the remaining angle, and LerpAngle takes the short way
        // across the ±π wrap.
        Orientation.Y = Mathf.LerpAngle(Orientation.Y, direction.Angle(), (float)delta * 3);

        // The rotation is only applied while moving, so a slow or idle fish keeps its last
        // heading.
        if (isMoving())
        {
            Rotation = Orientation;
        }


        MoveAndSlide();


    }

    private void _on_target()
    {
        if (wander) {
            TargetPosition = new Vector3((float)GD.RandRange(-nradius, nradius), 0, (float)GD.RandRange(-nradius, nradius));
            return;
        }


        
        // This is an offset from the fish to the followed node with Y dropped, so following stays
        // horizontal.
        TargetPosition = new Vector3(NodeToFollow.GlobalPosition.X - GlobalPosition.X, 0, NodeToFollow.GlobalPosition.Z - GlobalPosition.Z);


    }

    protected virtual void Animate()
    {
        if (isMoving())
        {
            AP.Play("swim");

        }
        else
        {
            AP.Play("Idle");

        }
    }

    protected bool isMoving()
    {

        // The check is per axis, not on total speed: at scale 1, either X or Z must exceed 0.5.
        if (Mathf.Abs(this.Velocity.X) > Mathf.Abs(0.5f * this.Scale.X) || Mathf.Abs(this.Velocity.Z) > Mathf.Abs(0.5f * this.Scale.X))
        {
            return true;
        }

        return false;
    }
}
