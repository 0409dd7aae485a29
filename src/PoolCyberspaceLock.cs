/*
 * Unlocks only with the garden unlocked, more than six emerods, and both keys. Otherwise, locked
 * is left unchanged.
 */
using Godot;
using System;

public partial class PoolCyberspaceLock : Warp
{
	public override void tryUnlock()
	{
		if ((Flags.array[(int)Flags.Saves.UnlockedGarden] == true && GameManager.emerodcount > 6) && Flags.array[(int)Flags.Saves.CaveKey] == true && Flags.array[(int)Flags.Saves.TowerKey] == true)
		{
			locked = false;
		}
	}
}
