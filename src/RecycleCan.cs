using Godot;
using Godot.Bridge;

[ScriptPath("res://Scripts/SceneScripts/Tower/RecycleCan.cs")]
public partial class RecycleCan : MeshInstance3D {
    [Export] private Sprite3D graphic;
    private byte bottles = 0;
    [Signal]
    public delegate void SevenBottlesEventHandler();
    private void _on_body_entered(Node body){
        if(body is RigidBody3D && body.IsInGroup("Bottle")){
            bottles++;
            // Fires on the eighth bottle and again on every bottle after it.
            if(bottles > 7){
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
