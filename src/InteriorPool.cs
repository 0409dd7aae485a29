/*
 * Level script whose only added behavior records the PoolcatDied flag when the pool cat dies.
 */
using Godot;
using System;

public partial class InteriorPool : levelinit
{
	public override void _Ready()
	{
		base._Ready();
	}
    private void _on_poolcat_death()
    {
        Flags.SetFlagTrue(Flags.Saves.PoolcatDied);
    }
}
