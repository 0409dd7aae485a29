/*
 * Flies a missile forward, explodes once when its raycast hits something, then frees itself. timer
 * counts physics frames and frees the node past 5000. Explode sets it to 4750, leaving about 250
 * frames for sound and particles.
 */
using Godot;


public partial class missile : Area3D
{
    public byte speed = 14;
    [Export] private byte damage;
    [Export] protected ushort timer = 0;
    public RayCast3D detector;
    protected Node3D model;
    protected AudioStreamPlayer3D ExplodeSFX;
    protected bool blewup = false;

    public override void _Ready(){
        model = GetNode<Node3D>("RootNode");
        detector = GetNode<RayCast3D>("RayCast3D");
        ExplodeSFX = GetNode<AudioStreamPlayer3D>("ExplodeSFX");
        ExplodeSFX.VolumeLinear = AudioManager.SfxVolume;
    }

    public override void _PhysicsProcess(double delta){
        // The node moves along its local -Z axis at speed units per second.
        Position += -Transform.Basis.Z * speed * (float)delta;
        timer+= 1;
        if(timer > 5000){QueueFree();}


        // blewup keeps Explode from running again while the node lingers after impact.
        if(detector.GetCollider() != null && !blewup){
            Explode();
        }
    }
    
    protected virtual void Explode(){
        foreach(Node3D body in GetOverlappingBodies()){
            if(body is RigidBody3D r){
                // The impulse points from the missile to the body and grows with distance, ten
                // times the offset.
                r.ApplyCentralImpulse(-(Position - r.Position) * 10);
            }
            if(body is player p){
                p.knock = -((Position - p.Position)*10);
            }

        }
        ExplodeSFX.Play();
        model.Visible = false;
        GetNode<GpuParticles3D>("Explode/GPUParticles3D").Emitting = true;
        timer = 4750;
        blewup = true;
    }
}
