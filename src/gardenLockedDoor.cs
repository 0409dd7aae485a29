using Godot;
using System;

public partial class gardenLockedDoor : Warp
{

	public override void tryUnlock()
	{
		// Needs emerodcount above 2 and both story flags; otherwise the door stays locked.
		if(GameManager.emerodcount>2 && Flags.array[22] && Flags.array[7])
		{
			Flags.SetFlagTrue(Flags.Saves.UnlockedGarden);
			locked=false;
		}
	}
}
