/*
 * A rigid body that plays an impact sound chosen by its exported material, and whose velocity
 * other code can override in the physics step. _Ready loads the stream and adds the audio player
 * as a child. Each _IntegrateForces applies a stored throw direction, then a one-shot velocity. It
 * plays the sound once per touch.
 */
using Godot;

public partial class Hold : RigidBody3D
{
    [Export]
    private MaterialType current;
    private const float throw_force = 20;
    /// <summary>
    /// Stored throw direction, reapplied every physics step while nonzero, scaled by throw_force:
    /// (0, 0.5, -1) gives velocity (0, 10, -20).
    /// </summary>
    private Vector3 linear_vel = Vector3.Zero;
    /// <summary>
    /// One-shot velocity, used in the next physics step and then cleared.
    /// </summary>
    private Vector3 temp_vel = Vector3.Zero;
    private AudioStreamPlayer3D a = new AudioStreamPlayer3D();
    private bool played = false;

    private enum MaterialType
    {
        Stone,
        Metal,
        Wood,
        Plastic,
        Calc
    }

    public override void _Ready()
    {
        // Contact monitoring must be on for GetContactCount to report anything, and one reported
        // contact is enough to tell touching from not.
        MaxContactsReported = 1;
        ContactMonitor = true;




        // Load the appropriate impact sound based on the current material type
        switch (current)
        {
            case MaterialType.Stone:
                a.Stream = ResourceLoader.Load<AudioStream>("uid://s0iiaw7blh0f");
                break;


            case MaterialType.Wood:
                a.Stream = ResourceLoader.Load<AudioStream>("uid://v1ml5vba88ao");
                break;

            case MaterialType.Metal:
                a.Stream = ResourceLoader.Load<AudioStream>("uid://bruaqmh64nxkb");
                break;

            case MaterialType.Plastic:
                a.Stream = ResourceLoader.Load<AudioStream>("uid://uru53b28nep4");
                break;
            case MaterialType.Calc:
                a.Stream = ResourceLoader.Load<AudioStream>("uid://4rqq6ibrn26n");
                break;

        }


        // Apply the current SFX volume
        a.VolumeLinear = AudioManager.SfxVolume;
        // As a child, the player follows the body's position; the volume is read only once, here.
        AddChild(a);
    }

    public override void _IntegrateForces(PhysicsDirectBodyState3D state)
    {
        if (linear_vel != Vector3.Zero)
        {
            state.LinearVelocity = linear_vel * throw_force;
        }
        if (temp_vel != Vector3.Zero)
        {
            // Set after the throw velocity, so it wins for this step.
            state.LinearVelocity = temp_vel;
            temp_vel = Vector3.Zero;
        }




        // Check for contacts and play impact sound on the first collision only
        if (GetContactCount() > 0)
        {
            if (!played)
            {
                a.Play();
                played = true;

            }
        }
        else
        {
            played = false; // Reset when no contacts remain, allowing sound to play again
        }
    }
    /// <summary>
    /// Passing Vector3.Zero stops the per-step override.
    /// </summary>
    public void UpdateV(Vector3 lv)
    {
        linear_vel = lv;
    }

    public void UpdateTV(Vector3 nv)
    {
        temp_vel = nv;
    }
}
