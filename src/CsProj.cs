/*
 * A projectile area that gives its mesh a random colour on ready, then each physics tick spins the
 * mesh and steps along its forward axis. It frees itself once its lifetime runs out, on touching
 * static or CSG geometry, or after damaging a body of the opposing side.
 */
using Godot;

public partial class CsProj : Area3D
{
    private MeshInstance3D projmesh;

    public sbyte dmgamt = 1;
    public bool hostile = false;
    public float lifetime = 3f;
    public float speed = 0.6f;

    public override void _Ready() {
        projmesh = GetNode<MeshInstance3D>("MeshInstance3D");

        // Duplicating first keeps the colour change from reaching other meshes that share the
        // material.
        var proj_material = projmesh.GetSurfaceOverrideMaterial(0).Duplicate() as StandardMaterial3D;
        proj_material.AlbedoColor = new Color(GD.Randf(), GD.Randf(), GD.Randf(), 1f);
        projmesh.MaterialOverride = proj_material;
    }

    public override void _PhysicsProcess(double delta) {
        base._PhysicsProcess(delta);

        // Lifetime
        if (lifetime > 0) {
            lifetime -= (float) delta;
        }
        else {
            // With the default 3, the projectile is freed on the first tick after about three
            // seconds.
            QueueFree();
        }

        // Rotation
        projmesh.RotateY((float) delta);

        Vector3 vec = -GlobalTransform.Basis.Z.Normalized();
        // The step is not scaled by delta, so at 60 ticks per second, 0.6 moves 36 units per
        // second.
        Position += vec * speed;
    }

    private void _on_body_entered(Node3D body) {
        // Mesh
        if (body is StaticBody3D || body is CsgShape3D) {
            QueueFree();
            return;
        }

        // Healths
        if (body.HasMethod("takeDamage")) {
            // Same-side bodies are skipped and the projectile keeps flying instead of being freed.
            if (hostile && body is CSEnemy) {
                return;
            }
            if (!hostile && body is CSPlayer) {
                return;
            }
            
            // The projectile passes itself as the damage source.
            body.Call("takeDamage", this, dmgamt);
            QueueFree();
        }
    }
}
