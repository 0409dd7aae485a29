using Godot;

/// <summary>
/// Cat Warp.
/// </summary>
public partial class HeadstoneWarpTrigger : StaticBody3D
{
	// NPC
	private bool done = false;
	public void NpcInteract()
	{
		// Do nothing if already loaded
		if (done)
			return;

		// Get load
		Load load = (Load)GetNode("/root/Load");

		// Set flag saying we visited the kitten graveyard
		Flags.SetFlagTrue(Flags.Saves.VisitedKittenGraveyard);

		// Save game
		if (!GameManager.debug)
			Flags.SaveData();

		// Load the graveyard scene
		load.LoadScene("uid://cw7yqgoe16w5o", true);

		done = true;
	}
}
