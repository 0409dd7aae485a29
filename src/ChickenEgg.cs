/*
 * Counts down a fertilized egg's hatch timer, changing its crack texture and playing sounds at
 * three stages before spawning a chicken and freeing itself. _Ready makes a per-egg material copy,
 * picks the sex and chirp pitch, and loads the stage textures that _PhysicsProcess later applies.
 */
using Godot;
using Riptide;

public partial class ChickenEgg : Hold
{
    /// <summary>
    /// Seconds left until hatching. Stages fire below 40, 25, 10 and 0, so a fresh egg first cracks
    /// after 10 s and hatches after 50 s.
    /// </summary>
    private float i = 50f;
    private PackedScene chickenScene;
    private byte phase = 0;
    [Export]
    private AudioStreamPlayer3D Crack;
    [Export]
    private AudioStreamPlayer3D Chirp;
    private MeshInstance3D Mesh;
    private StandardMaterial3D mat;
    private Texture2D p1t;
    private Texture2D p2t;
    private Texture2D p3t;
    public bool fertilized = true;
    private bool isFemale = false;
    public override void _Ready()
    {
        base._Ready();
        chickenScene = ResourceLoader.Load<PackedScene>("uid://dc4mql8cdmv7o");
        Mesh = GetNode<MeshInstance3D>("MeshInstance3D");
        // Copying the material lets this egg change its texture without altering other eggs that
        // share the mesh's material.
        mat = Mesh.GetActiveMaterial(0).Duplicate() as StandardMaterial3D;
        Mesh.MaterialOverride = mat;
        mat.AlbedoTexture = null;
        // Integer RandRange(0, 1) returns 0 or 1, so each sex has an even chance.
        if (GD.RandRange(0, 1) == 0) isFemale = true;

        string gender = "male";
        if (isFemale) gender = "female";
        GameManager.PrintDebug("Egg Gender: " + gender);

        if (!isFemale) Chirp.PitchScale = (float)GD.RandRange(0.85f, 0.95f);
        else Chirp.PitchScale = (float)GD.RandRange(0.96f, 1.1f);

        p1t = ResourceLoader.Load("uid://duyi8kntjmt0n") as Texture2D;
        p2t = ResourceLoader.Load("uid://bdarq2e2pv40i") as Texture2D;
        p3t = ResourceLoader.Load("uid://cnuu7aww670us") as Texture2D;
    }
    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);
        if (fertilized)
        {
            i -= (float)delta;
            // Each stage also checks phase and then returns, so at most one stage advances per
            // frame, even after a long delta.
            if (i < 40 && phase == 0)
            {
                Crack.Play();
                mat.AlbedoTexture = p1t;
                phase = 1;
                return;
            }
            if (i < 25 && phase == 1)
            {
                Crack.Play();
                mat.AlbedoTexture = p2t;
                phase = 2;
                return;
            }
            if (i < 10 && phase == 2)
            {
                Crack.Play();
                Chirp.Play();
                mat.AlbedoTexture = p3t;
                phase = 3;
                return;
            }
            if (i < 0 && phase == 3)
            {
                Crack.Play();
                Chirp.Play();
                var cluck = chickenScene.Instantiate() as chicken;
                cluck.isFemale = isFemale;
                cluck.Position = GlobalPosition;
                // The chicken joins the scene only while the count is under the limit, and the egg
                // is freed either way.
                if (Entities.entitylimit > Entities.currententities)
                {
                    GetTree().CurrentScene.AddChild(cluck);
                    Entities.currententities++;
                }
                else cluck.QueueFree();
                QueueFree();
                return;
            }
        }
    }
}
