/*
 * Drifts toward the player each physics frame, slowly after _on_screen and fast after
 * _not_on_screen. On player contact it may set the Trapped flag, save, and load a random fake
 * level.
 */
using Godot;
using System;

public partial class Beast : Area3D
{
	private player playa;
	private AudioManager Audio;
	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		playa = GetTree().GetFirstNodeInGroup("Player") as player;
	}

	public override void _PhysicsProcess(double delta)
	{
		// Lerp weight is speed times delta: at speed 2 and 60 fps about 0.033, closing roughly 3%
		// of the gap each frame.
		GlobalPosition = GlobalPosition.Lerp(playa.GlobalPosition, speed * (float)delta);

	}

	int GetMinorTrap(string mTrapLevel)
	{
		if (mTrapLevel == "uid://c35j64so5fyxb")
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

	float speed = 2;
	bool loled = false;
	void _on_screen()
	{
		// Laughs when the player is within 5 units; loled makes the laugh play at most once.
		if(GlobalPosition.DistanceTo(playa.GlobalPosition) < 5 && loled == false)
        {
			Audio.Play((int)AudioManager.Ids.BeastLaugh);
			loled = true;
        }
		speed = .1f;
	}
	void _not_on_screen()
	{
		speed = 2;
	}

	void _on_body_entered(Node body)
	{
		// Integer RandRange is inclusive, so half of player contacts trigger the warp.
		if (body is player && GD.RandRange(0, 1) == 1)
		{
			var Load = GetNode<Load>("/root/Load");
			Flags.array[(int)Flags.Saves.Trapped] = true;
            int i = GD.RandRange(0, GameManager.FakeLvls.Length-1);
			GameManager.lastscene = GameManager.FakeLvls[i];
			// Saves after setting Trapped and lastscene so both persist.
			Flags.SaveData();
			Audio.Play((int)AudioManager.Ids.Warp, .5f);

			Load.LoadScene(GameManager.FakeLvls[i], true);
			QueueFree();


		}
	}
}
