/*
 * Unlocks only when emerodcount exceeds two and both ChessKey and FactoryKey flags are set, saving
 * UnlockedGarden.
 */
using Godot;
using System;

public partial class gardenLockedDoor : Warp
{

	public override void tryUnlock()
	{
		if(GameManager.emerodcount>2 && Flags.array[(int)Flags.Saves.ChessKey] && Flags.array[(int)Flags.Saves.FactoryKey])
		{
			Flags.SetFlagTrue(Flags.Saves.UnlockedGarden);
			locked=false;
		}
	}
}
