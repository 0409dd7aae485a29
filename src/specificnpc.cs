/*
 * At load, switches this NPC's dialog key to OutdoorNPC1 when the game time is past a fixed
 * moment.
 */
using Godot;
using System;

public partial class specificnpc : DialogNPC
{
    public override void _Ready()
    {
        base._Ready();
        if(GameManager.curTime > new DateTime(2026, 10, 15, 12, 0, 0)){
            dialogKey = "OutdoorNPC1";
        }
    }
}
