using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class AudioManager : Node
{
	public override void _Ready()
	{
		//get all children of type audiostream player and add them to the list
		foreach (Node child in GetChildren())
		{
			// Every child must be an AudioStreamPlayer or this cast throws. List order follows
			// child order, so a sound's number is its child index.
			sounds.Add((AudioStreamPlayer)child);
		}
	}

	public List<AudioStreamPlayer> sounds = new List<AudioStreamPlayer>();
	public bool loop;
	public AudioStreamPlayer audio;
	//call this function to play a sound with a given id.
	//You can also change the speed and volume and fadein here
	public void Play(int id, float speed = 1, float fadein = 0, float volume = 1)
	{
		var audio = sounds.ElementAt(id);
		if (fadein > 0)
		{
			//If there's a fade in, create a tween and start the tween at zero volume in order to gradually fade audio in
			Tween fade_in = GetTree().CreateTween();
			// -80 dB is the silent starting point for the fade.
			audio.VolumeDb = -80;
			// The volume argument is a decibel target, so the default of 1 means +1 dB.
			fade_in.TweenProperty(audio, "volume_db", volume, fadein);
			fade_in.Finished += () =>
			{
				//At the end of tween, multiply the audio volume linear by either music or sfx volume
				if (audio.IsInGroup("Music"))
				{
					// The global level scales linear volume. For example, 1.0 linear (0 dB) times
					// a MusicVolume of 0.5 gives 0.5, about -6 dB.
					audio.VolumeLinear *= MusicVolume;
				}
				else
				{
					audio.VolumeLinear *= SfxVolume;
				}
			};

		}
		else
		{
			//Apply the volume on the specific audio player
			audio.VolumeDb = volume;
			//Apply the global volume on the audio player
			if (audio.IsInGroup("Music"))
			{
				audio.VolumeLinear *= MusicVolume;
			}
			else
			{
				audio.VolumeLinear *= SfxVolume;
			}
		}
		audio.PitchScale = speed;

		audio.Play();

	}

	public void PlayCopyProgress(int copyid, int id, float speed, float fadein = 0, float volume = 1)
	{
		//Copy audio progress from audiosource
		audio = sounds.ElementAt(copyid);
		// Read the position before Stop, because stopping resets playback.
		float where = audio.GetPlaybackPosition();
		//Stop previous audio
		audio.Stop();
		audio = sounds.ElementAt(id);
		//Play this audio
		Play(id, speed, fadein, volume);
		//Jump to progress
		audio.Seek(where);
	}

	public AudioStream GetStream(Ids id)
	{
		return sounds[(int)id].Stream;
	}

	/// <summary>
	/// These are static, so they are shared by every AudioManager. They are used as linear
	/// multipliers.
	/// </summary>
	public static float MusicVolume = 1;
	public static float SfxVolume = 1;

	public void solo(int song, float fadein = 0.5f)
	{
		var audio = sounds[song];
		float volume = audio.VolumeDb;
		// Pause all music first so only the solo track is heard.
		pause();
		Tween fade_in = GetTree().CreateTween();
		audio.VolumeDb = -80;
		// The multiplier is captured now, so level changes made during the fade are not applied.
		float mult = 1;
		if (audio.IsInGroup("Music"))
		{
			mult = MusicVolume;
		}
		else
		{
			mult = SfxVolume;
		}
		fade_in.TweenProperty(audio, "volume_db", 1, fadein);
		fade_in.Finished += () =>
		{
			audio.VolumeLinear *= mult;
		};
		audio.Play();
		// Music resumes when the solo track ends. A handler is added on every call.
		audio.Finished += unpause;
	}

	public void unpause()
	{
		for (int i = 0; i < GetTree().GetNodesInGroup("Music").Count; i++)
		{
			((AudioStreamPlayer)GetTree().GetNodesInGroup("Music")[i]).StreamPaused = false;
		}
	}

	public void pause()
	{
		for (int i = 0; i < GetTree().GetNodesInGroup("Music").Count; i++)
		{
			((AudioStreamPlayer)GetTree().GetNodesInGroup("Music")[i]).StreamPaused = true;
		}
	}

	public async void Stop(int id, float fadeout = 3)
	{
		var audio = sounds[id];
		Tween fade_out = GetTree().CreateTween();
		fade_out.TweenProperty(audio, "volume_db", -80, fadeout);
		// Wait for the fade before stopping. As an async void method, the caller does not wait.
		await ToSignal(fade_out, Tween.SignalName.Finished);
		audio.Stop();
		// Paused music resumes after any sound is stopped.
		unpause();
	}

	public void StopAll()
	{
		// Only nodes in the Music group are stopped. Effects keep playing.
		GetTree().CallGroup("Music", "stop");

	}

	[Signal]
	public delegate void AudioAlertEventHandler(Vector3 where);

	public void AudioAlertHeard(Vector3 Position)
	{
		// Relays the heard position to listeners of AudioAlert.
		EmitSignal(SignalName.AudioAlert, Position);
	}

	// Sounds named by older level scripts, on the Ids entries closest to them.
	public enum City { GetLedgeSound = Ids.Paper, SquareOnTheMap = Ids.Key, MonagainerLeon = Ids.Clapping }
	public enum Sound { Maze = Ids.Success, Burn = Ids.BigExplosion }
	/// <summary>
	/// Each value is an index into sounds, so it must match that node's position among the
	/// children. Setting stress8 to 138 fixes the count from that point on.
	/// </summary>
	public enum Ids : UInt16
	{
		PrankReaction,
		MusMenu,
		SfxJump,
		SfxWah,
		MusLuci,
		FlagRecovered,
		FlagTaken,
		FlagStolen,
		FlagCaptured,
		Hopeless,
		Factory,
		Flag,
		Holiday,
		Booyousuck,
		Clapping,
		Emerod,
		SwordEquip,
		SwordSlash,
		WeirdAmb,
		Brisania,
		Rock,
		Key,
		HowCouldYou,
		Success,
		Wind,
		Spaceship,
		Robotalk,
		Chess,
		Metal,
		Wood,
		MenuHover,
		MenuSelect,
		LobbyB,
		Garden,
		TheEnd,
		PewPew,
		meowBoom,
		happy0, // id's from here are not dynamically initialized and need to be added manually.
		happy1,
		happy2,
		happy3,
		happy4,
		anger0,
		anger1,
		anger2,
		stress0,
		love0,
		love1,
		love2,
		love3,
		zeal0,
		zeal1,
		zeal2,
		happy5,
		happy6,
		happy7,
		stress1,
		stress2,
		stress3,
		pop,
		WeirdAmb2,
		beach,
		zeal3,
		zeal4,
		anger3,
		anger4,
		anger5,
		stress4,
		stress5,
		stress6,
		love4, 
		love5,
		love6,
		love7,
		city,
		tower,
		cloudworld,
		col,
		YouHaveTheBag,
		MewMewMew,
		PoliceSiren,
		LobbyC,
		CatScrem,
		Paper,
		Laugh,
		Laugh2,
		Tower2,
		Cave,
		happy8,
		happy9,
		Launch,
		BigExplosion,
		hohoho,
		dressup,
		merchantbeg1,
		merchantbeg2,
		merchantbeg3,
		merchantthanks1,
		merchantthanks2,
		merchantdontgo1,
		merchantdontgo2, //Merchant
		Crack,
		Chirp,
		OwMeow,
		Hurt,
		Footstep,
		Clock,
		HappyYay,
		StressAck,
		AngerGR,
		ZealAh,
		ILoveYou,
		Splosh,
		BeastLaugh,
		Cloudworl,
		ButtonPush,
		ButtonNo,
		Engine,
		BlankPlaceholder,
		DoorOpen,
		DoorClose,
		Whistle,
		love8,
		stress7,
		militarycamp,
		StarsAndStripesForever,
		Warp,
		OddScream,
		Crying,
		Flowerworld,
		zeal7,
		zeal8,
		musuem,
		flesh,
		cyberspace,
		alvetixworld,
		zeal9,
		dialogue_dr,
		stress8 = 138,
		happy11,
		happy12,
		kittengraveyard,
		alter,
		cyberspace2,
		Forest,
		Tutorial,
		Zeal6,
		Coaster,
		ObjectCreate,
		Dash,
		Scare,
		Scream1,
		Scream2,
		Scream3,
		Scream4,
		Scream5,
		Scream6,
		DemonLaugh,
		Cloth,
		Cloth2,
		Static,
		Hell,
		TodayMewMew,
		TutorialLoud,
		TutorialQuiet,
		Flowercollected,
		Cat01,
		Hope,
		Meow1,
		Meow2,
		Meow3,
		Meow4,
		Meow5,
		Meow6,
		Piano,
		Computer
	}
}
