/*
 * A spinning pickup: when a body in the Player group touches it while it is visible, it updates
 * save flags, saves, hides the user interface and loads another scene.
 */
using System;
using Godot;
using static Flags;

public partial class EscapeEmerod : Area3D
{
    [Export]
    private string EscapeTo;
    [Export] private Saves warpsave;
    public override void _PhysicsProcess(double delta)
    {
        // Turns 3 degrees per physics tick, not scaled by delta, so the spin speed follows the
        // physics tick rate.
        RotateY(3 * Mathf.DegToRad(1));
    }
    private void _on_body_entered(Node3D body)
    {
        if(Visible){
            if(body.IsInGroup("Player")){
                array[(int)Flags.Saves.Trapped]=false;
                array[(int)warpsave]=true;
                SaveData();
                Load load=GetNode<Load>("/root/Load");
                GetTree().CurrentScene.GetNode<CanvasLayer>("%UserInterface").Visible=false;
                // Skips loading if a load is already running, but the save and the hidden
                // interface above still happen.
                if(Load.loading==false){
                load.LoadScene(EscapeTo);
                }
            }
        }
    }
}
