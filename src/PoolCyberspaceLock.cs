using Godot;
using System;

public partial class PoolCyberspaceLock : Warp
{
	public override void tryUnlock()
	{
		// Needs flags 78, 43 and 37 and at least seven emerods, since the test is "more than six".
		if ((Flags.array[78] == true && GameManager.emerodcount > 6) && Flags.array[43] == true && Flags.array[37] == true)
		{
			locked = false;
		}
	}
}
