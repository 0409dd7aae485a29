using Godot;

public partial class race : Area3D
{
	// Cinina describes to you how to play this game. Very important.
	PackedScene insturct;
	byte score;
	byte losses;

	// semaphore
	public bool racin;
	bool starting;
	[Export] Label ui;

	// racecarey. the key to begin the race.
	[Export] Node3D key;

	AudioManager Audio;

	[Export] TextureRect leIndicator;

	SceneTreeTimer tiyme;
	public override void _Ready()
	{
		
		// Only pickups that are children at ready time feed addPoint.
		foreach (Node3D child in GetChildren())
		{
			if (child is RaceCol col)
			{
				col.RaceColCollected += addPoint;
			}
		}
		Audio = GetNode<AudioManager>("/root/AudioManager");
		insturct = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste");
	}

	void _on_body_entered(Node3D body)
	{
		if (body.IsInGroup("RaceCar"))
		{
			GameManager.PrintDebug("losses:" + losses.ToString(), GameManager.OutputType.Standard);
			GameManager.PrintDebug("startscore:" + score.ToString(), GameManager.OutputType.Standard);
			CanvasLayer UI = GetNode<CanvasLayer>("%UserInterface");
			DialogBox text = insturct.Instantiate<DialogBox>();
			text.key = "Race";
			// The dialog shows on every entry, but a race is scheduled five seconds later only if
			// none is running or scheduled and the flag is unset.
			if (!racin && !starting && !Flags.array[(byte)Flags.CanDialog.chess_intro_launch_race])
			{
				starting = true;
				GetTree().CreateTimer(5).Timeout += startRace;
			}
			UI.AddChild(text);
		}
	}
	void startRace()
	{
		starting = false;
		racin = true;
		tiyme = GetTree().CreateTimer(60);
		tiyme.Timeout += endRace;
		Visible = true;
	}
	public override void _PhysicsProcess(double delta)
	{
		if (racin)
		{
			ui.Text = "Time Left: " + ((int)tiyme.TimeLeft).ToString() + " Score: " + score.ToString();
		}
		else
		{
			ui.Text = string.Empty;
		}
	}

	/// <summary>
	/// A first run under 74 is a loss; after a loss, zero shows the loss picture and key; exactly
	/// 75 wins. Other scores show nothing.
	/// </summary>
	void endRace()
	{
		racin = false;

		if (score < 74 && losses == 0)
		{
			Audio.Play((int)AudioManager.Ids.Booyousuck);
			GameManager.PrintDebug("endscore:" + score.ToString(), GameManager.OutputType.Standard);
			losses++;

		}
		else if (losses >= 1 && score == 0)
		{
			Audio.Play((int)AudioManager.Ids.Booyousuck);
			leIndicator.Visible = true;
			leIndicator.Texture = ResourceLoader.Load<Texture2D>("uid://x5eg5x5alhhw");
			GetTree().CreateTimer(4).Timeout += hideTexture;
			if (key != null)
			{
				key.Visible = true;
			}
		}
		else if (score == 75)
		{
			Audio.Play((int)AudioManager.Ids.Success);
			leIndicator.Visible = true;
			leIndicator.Texture = ResourceLoader.Load<Texture2D>("uid://cxe4def7x8y8h");
			GetTree().CreateTimer(4).Timeout += hideTexture;
			Flags.SetFlagTrue(Flags.Saves.WonTheRace);

			if (key != null)
			{
				key.Visible = true;
			}
		}
		score = 0;
		Visible = false;
		// Unhooked so the timer, still running after a finish-line end, can't end the race again.
		tiyme.Timeout -= endRace;
	}

	void addPoint()
	{
		score++;
	}

	void hideTexture()
	{
		leIndicator.Visible = false;
	}

	void _on_finish_line_body_entered(Node3D body)
	{
		if (racin && body.IsInGroup("RaceCar"))
		{
			 endRace(); // colliding with the finish line ends the race. The timer (60 seconds)
								//should be the only thing to do that afterwards
		}
	}
}
