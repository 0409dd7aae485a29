using Godot;

public partial class chess : levelinit
{
	// after you have eaten 5 checkmates, the ladder appears and you CAN make it to warp world real quick
	[Export] Node3D ledoor;
	/// <summary>
	/// Counts popped balloons; the door and its sound come only on the fifth pop.
	/// </summary>
	byte popped;

	// unlock racetrack 1 way and then you can warp back.
	byte flowercount;

	// if we eat 4 special flowers then we got you cinina. Dont give the player the game win for
	// doing it smarter. 
	bool done;

	const byte maxflowercount = 4;
	public override void _Ready()
	{
		base._Ready();
		// A saved unlock reveals the area on load without collecting the flowers again.
		if (Flags.array[(int)Flags.Saves.UnlockedFlowerworld])
		{
			FlowerReveal();
		}
	}

	void _on_balloon_popped()
	{
		AudioManager AM = GetNode<AudioManager>("/root/AudioManager");
		popped++;
		if (popped == 5)
		{
			ledoor.Visible = true;
			AM.Play((int)AudioManager.Ids.WeirdAmb2, speed: 1);
		}
	}

	/// <summary>
	/// Shows the mesh and enables its collider, so the area can be stood on.
	/// </summary>
	void FlowerReveal()
	{
		var m = GetNode<MeshInstance3D>("NavigationRegion3D/MeshInstance3D");
		m.Visible = true;
		var collider = GetNode<CollisionShape3D>("NavigationRegion3D/MeshInstance3D/StaticBody3D/CollisionShape3D");
		collider.Disabled = false;
	}

	private void WarpReveal()
	{
		a.StopAll();
		a.Play((int)AudioManager.Ids.happy0, speed: 0.85f, volume: Mathf.LinearToDb(0.5f));
		GameUI.showImg("uid://dcsg8cqpg54br", 5000);
		playa.Position = new Vector3(334.74f, 38.0f, 0.256f);
		playa.SetVelocity(Vector3.Zero);
		playa.rotateCamera(playa.getCamRotation());

		GetNode<Node3D>("Shards/Flowers").Visible = true;

	}
	void FlowerGet()
	{
		// After done the count stops, so the sound, reveal and save run once.
		if (!done)
		{
			flowercount++;
		}
		if (flowercount < maxflowercount)
		{
			GameManager.PrintDebug(flowercount.ToString(), GameManager.OutputType.Standard);
		}
		else
		{
			if (!done)
			{
				done = true;
				a.Play((int)AudioManager.Ids.Crying, speed: 3, volume: Mathf.LinearToDb(2));
				FlowerReveal();
				Flags.SetFlagTrue(Flags.Saves.UnlockedFlowerworld);
			}

		}
	}
}
