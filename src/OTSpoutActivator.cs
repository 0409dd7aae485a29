/*
 * Counts calls to IncreaseCount and, on the fourth call, activates and creates the child Spout
 * with a sound.
 */
using Godot;

public partial class OTSpoutActivator : Node3D
{
	byte pressed = 0;

	void IncreaseCount()
	{
		pressed += 1;
		if (pressed == 4)
		{
			var spout = GetNode<Spout>("Spout");
			spout.active = true;
			spout.Create();
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.ObjectCreate,0.7f);
		}
	}
}
