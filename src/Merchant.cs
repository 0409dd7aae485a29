/*
 * Runs a merchant trigger zone: when the player walks in, it shows the whatever node and plays one
 * of three begging lines, and when the player leaves, it hides that node and plays one of two
 * pleading lines. While the player is inside, pressing interact with at least required col plays a
 * thanks line and calls DoAction. DoAction marks the sale, takes the col and shows the reward.
 */
using Godot;
using System;

public partial class Merchant : Area3D
{
	
	[Export]
	short required;
	bool playainarea;
	[Export]
	Node3D whatever;
	[Export]
	Node3D reward;
	bool bought = false;
	
	AudioManager audio;

	[Export]
	Flags.Saves save;

	public override void _Ready()
	{
		audio = GetNode<AudioManager>("/root/AudioManager");

		// A merchant whose save flag is already set starts as bought, so it ignores the player
		// from the start.
		if (Flags.array[(ushort)save])
		{
			bought = true;
		}
	}

	private void _on_body_entered(Node body)
	{
		if (body is not player || bought)
			return;

		whatever.Visible = true;
		playainarea = true;

		switch (GD.RandRange(0, 2))
		{
			case 0:
				audio.Play((int)AudioManager.Ids.merchantbeg1);
				break;
			case 1:
				audio.Play((int)AudioManager.Ids.merchantbeg2);
				break;
			case 2:
				audio.Play((int)AudioManager.Ids.merchantbeg3);
				break;
		}

	}

	private void _on_body_exited(Node body)
	{
		if (body is not player || bought)
			return;

		
		whatever.Visible = false;
		playainarea = false;

		if (GD.RandRange(0, 1) == 0)
		{
			audio.Play((int)AudioManager.Ids.merchantdontgo1);
		}
		else
		{
			audio.Play((int)AudioManager.Ids.merchantdontgo2);
		}

	}

	public override void _PhysicsProcess(double delta)
	{
		if (playainarea && !bought && Input.IsActionJustPressed("interact"))
		{
			// With too little col the press does nothing: no sound plays and no col is taken.
			if (GameManager.col >= required)
			{
				if (GD.RandRange(0, 1) == 0)
				{
					audio.Play((int)AudioManager.Ids.merchantthanks1);
				}
				else
				{
					audio.Play((int)AudioManager.Ids.merchantthanks2);
				}

				DoAction();
			}
		}
	}

	/// <summary>
	/// Being virtual, derived merchants can replace what a purchase does; an override that skips
	/// this body must set bought itself, or the merchant can be bought again.
	/// </summary>
	protected virtual void DoAction() {

		bought = true;
		GameManager.col -= required;

		reward.Visible = true;

	}

}
