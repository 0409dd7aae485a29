/*
 * A spinning pickup that plays its sparkle sound from the start, then stops it, emits Collected
 * and hides itself when the player enters during a maze run.
 */
using Godot;

[ScriptPath("res://Scripts/SceneScripts/Tower/MazeKey.cs")]
public partial class MazeKey : Area3D {
    private AudioStreamPlayer3D Sparkle;
    [Signal]
    public delegate void CollectedEventHandler();
    public override void _Ready() {
        Sparkle = GetNode<AudioStreamPlayer3D>("Sparkle");
        Sparkle.Play(0);
    }
    public void _on_body_entered(Node3D body){
        // The Visible check keeps an already collected, hidden key from emitting Collected again.
        if(body is player && MazeStarter.started && Visible){
            Sparkle.Stop();
            EmitSignal(SignalName.Collected);
            Visible = false;
        }
    }
    public override void _PhysicsProcess(double delta){
        RotateY(0.05235988f);
    }
}
