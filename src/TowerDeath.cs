/*
 * Reacts to the seven-bottle signal by playing a burn sound, starting particles and calling
 * BurnToDeath on the catmonster group. Twenty-five seconds later it shows the room door, disables
 * its own collision and hides itself.
 */
using Godot;

[ScriptPath("res://Scripts/SceneScripts/Tower/TowerDeath.cs")]
public partial class TowerDeath : MeshInstance3D {
    private bool started = false;
    /// <summary>
    /// The started guard makes the burn run only once.
    /// </summary>
    private void _on_recycle_seven_bottles(){
        if(!started){
            GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Sound.Burn);
            GetNode<GpuParticles3D>("GPUParticles3D").Emitting = true;
            GetTree().CallGroup("catmonster","BurnToDeath");
            // The timer keeps running while paused, and Hide resolves to this class's own method.
            GetTree().CreateTimer(25, true, false, false).Timeout += Hide;
            started = true;
        }
    }
    private void Hide(){
        GetNode<Node3D>("/root/Tower/Entities/RoomEnterDoor").Visible = true;
        // Disabling the shape stops the hidden mesh from still blocking bodies.
        GetNode<CollisionShape3D>("StaticBody3D/CollisionShape3D").Disabled = true;
        Visible = false;
    }
}
