/*
 * Counts distinct bottle rigid bodies that enter the can and emits SevenBottles when the count
 * reaches seven. A separate show area makes a graphic visible while the player is inside it and
 * hides it when the player leaves.
 */
using Godot;

[ScriptPath("res://Scripts/SceneScripts/Tower/RecycleCan.cs")]
public partial class RecycleCan : MeshInstance3D {
    [Export] private Sprite3D graphic;
    private byte bottles = 0;
    private System.Collections.Generic.HashSet<Node> counted = new();
    [Signal]
    public delegate void SevenBottlesEventHandler();
    private void _on_body_entered(Node body){
        // HashSet.Add returns false for a body already stored, so a repeat entry never reaches the
        // increment.
        if(body is RigidBody3D && body.IsInGroup("Bottle") && counted.Add(body)){
            bottles++;
            // Each bottle counts once, and the signal fires once, on the seventh.
            if(bottles == 7){
                EmitSignal(SignalName.SevenBottles);
            }
        }
    }
    private void _on_showarea_body_entered(Node body){
        if(body is player){
            graphic.Visible = true;
        }
    }
    private void _on_showarea_body_exited(Node body){
        if(body is player){
            graphic.Visible = false;
        }
    }
}
