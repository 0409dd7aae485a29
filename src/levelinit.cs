/*
 * Sets up a level scene. It places the player at a chosen warp marker, may give the terrain a
 * shader overlay based on the dominant emotion, plays music for that emotion and scatters random
 * mood objects. When online, it subscribes to KaiMultiplayer events in _EnterTree and keeps
 * networkplayers, a map from peer id to a spawned NetworkPlayer for each peer in this level's
 * channel. _ExitTree removes those same subscriptions. A physics timer reveals the lucycreator
 * node once, after a random delay.
 */
using Godot;
using System;
using System.Collections.Generic;
using Riptide;

public partial class levelinit : Node3D
{
	private GameUI GameUI;
	[Export]
	private MeshInstance3D Terrain1;
	[Export]
	private MeshInstance3D Terrain2;
	[Export]
	private string channel;
	[Export]
	private float musicspeed = 1f;
	[Export]
	private float musicvolume = 1f;
	[Export]
	private byte radius = 5;
	[Export]
	private byte moodRadiusX = 30;
	[Export]
	private byte moodRadiusZ;
	protected Node3D Entities;
	/// <summary>
	/// Seconds since the level loaded. It is set to -1 once the delayed reveal has fired, which
	/// stops the counting, and NetworkUpdate also reads it to decide whether to log joins.
	/// </summary>
	private float timer;
	private ushort seconds; // lmao
	[Export]
	private bool music;
	[Export]
	private int musicid;
	[Export]
	private int hmusicid;
	[Export]
	private int amusicid;
	[Export]
	private int zmusicid;
	[Export]
	private int smusicid;
	[Export]
	private int lmusicid;

	[Export]
	private byte moodObjectamt = 45;
	[Export]
	private bool doMoodObjects = true;
	[Export]
	private byte moodObjectLowestHeight = 1;
	[Export]
	private byte moodObjectHighestHeight = 75;
	[Export]
	private float moodObjectDistance = 3;

	[Export]
	private ushort multiplayerchannel;

	[Export]
	private ShaderMaterial screenshader;

	[Export]
	private bool cyberspace = false;

	//allow other nodes to get player easier
	protected player playa;
	private Rid rmap;
	/// <summary>
	/// Delay in seconds (30 to 120, chosen in _Ready) before the lucycreator node is revealed.
	/// </summary>
	private short howlong;
	/// <summary>
	/// Peer id to its spawned proxy. It is only created when GameManager.offline is false, so every
	/// handler below runs only in online mode.
	/// </summary>
	private Dictionary<int, NetworkPlayer> networkplayers;

	protected AudioManager a;

	public override void _EnterTree()
	{
		GameUI = GetNode<GameUI>("UserInterface/GameUI");
		if (!GameManager.offline)
		{
			networkplayers = new Dictionary<int, NetworkPlayer>(); // Create the networked players dictionary

			// If the client is not connected yet, the Drop handler is what enters the channel
			// later.
			if (KaiMultiplayer.client.IsConnected)
			{
				KaiMultiplayer.EnterChannel(multiplayerchannel);
			}
			KaiMultiplayer.UserUpdate += NetworkUpdate;
			KaiMultiplayer.client.ClientDisconnected += NetworkDisconnected;
			KaiMultiplayer.SkinLoaded += SkinReload;
			KaiMultiplayer.AbilityUpdate += AbilityUpdate;
			KaiMultiplayer.UsageUpdate += UsageUpdate;
			KaiMultiplayer.Meowed += Meow;
			KaiMultiplayer.Dropped += Drop;
		}
    }

	private void SkinReload(object s, AbilityEventArgs e)
	{
		// The node may already have been freed elsewhere, so the id check alone is not enough
		// before calling into it.
		if (networkplayers.ContainsKey(e.id) && GodotObject.IsInstanceValid(networkplayers[e.id]))
		{
			// CallDeferred runs ReloadSkin at idle time rather than inside the event callback.
			networkplayers[e.id].CallDeferred(NetworkPlayer.MethodName.ReloadSkin);
		}
	}

	private void Drop(object s, EventArgs e)
	{
		// After a drop, the client rejoins this level's channel once it is connected again.
		KaiMultiplayer.EnterChannel(multiplayerchannel);
    }
	private void Meow(object s, AbilityEventArgs e)
	{
		if (networkplayers.ContainsKey(e.id) && GodotObject.IsInstanceValid(networkplayers[e.id]))
		{
			networkplayers[e.id].CallDeferred(NetworkPlayer.MethodName.Meow);
		}
	}

    private void NetworkDisconnected(object _, ClientDisconnectedEventArgs e)
    {
        // The entry is removed even if its node was already invalid, so a stale id does not block
        // a later respawn.
        if (networkplayers.ContainsKey(e.Id))
        {
			if (GodotObject.IsInstanceValid(networkplayers[e.Id]))
			{
				networkplayers[e.Id].QueueFree(); // Delete the disconnected player
			}
            networkplayers.Remove(e.Id);
        }
    }

    /// <summary>
    /// Rebuilds the proxy set from KaiMultiplayer.ids, using channels to find which peers belong to
    /// this level.
    /// </summary>
    private void NetworkUpdate(object _, EventArgs e)
    {
		PackedScene ps;
		if (!cyberspace) ps = ResourceLoader.Load<PackedScene>("uid://g4lehtr35nw7");
		else ps = ResourceLoader.Load<PackedScene>("uid://bxxk7go2ipvdr"); // the fancy multicolor UUID network enemy
		foreach (int id in KaiMultiplayer.ids)
		{
            if (KaiMultiplayer.channels.ContainsKey(id))
            {
                // A peer that moved to another channel loses its proxy, and a "left" message is
                // logged.
                if (KaiMultiplayer.channels[id] != multiplayerchannel && networkplayers.ContainsKey(id)) // if this player exists on this map but in a different channel
                {
                    if (GodotObject.IsInstanceValid(networkplayers[id])) networkplayers[id].QueueFree(); // delete the network player
                    networkplayers.Remove(id); // remove it from the dictionary
                    GameUI.log("[color=red][b]" + KaiMultiplayer.peerinfo[id].name + "[/b] left this room.[/color]");
                }
                // A proxy is spawned only for peers in this channel that have no proxy yet, that
                // are not the local client, and whose peerinfo is known.
                if (!networkplayers.ContainsKey(id) && KaiMultiplayer.client.Id != id && KaiMultiplayer.channels[id] == multiplayerchannel && KaiMultiplayer.peerinfo.ContainsKey(id))
                {
                    NetworkPlayer n = ps.Instantiate<NetworkPlayer>();
                    n.id = id;
                    n.username = KaiMultiplayer.peerinfo[id].name;
                    // timer starts at 0, so peers found in the first 1.5 seconds after loading are
                    // added without a message. After the reveal sets timer to -1, every join is
                    // logged.
                    if (timer > 1.5f || timer < 0) GameUI.log("[color=green][b]" + KaiMultiplayer.peerinfo[id].name + "[/b] joined this room.[/color]");
                    networkplayers[id] = n;
                    AddChild(n);
                }
            }
        }
    }
    private void AbilityUpdate(object _, AbilityEventArgs e)
    {
		if (networkplayers.ContainsKey(e.id))
		{
			// The ability value is cast to byte before being stored on the proxy.
			networkplayers[e.id].activeability = (byte)KaiMultiplayer.Abilities[e.id];
			networkplayers[e.id].RefreshAbility();
		}
    }

	private void UsageUpdate(object _, AbilityEventArgs e)
	{
		if (networkplayers.ContainsKey(e.id))
		{
			networkplayers[e.id].UseAbility();
		}
	}

	public override void _Ready()
	{
		playa = GetTree().GetFirstNodeInGroup("Player") as player;
		// A warppos of 0 means no warp. Otherwise a marker named "Warp" plus the number is looked
		// up, for example "Warp2".
		if (GameManager.warppos != 0)
		{
			// puts player in specific warp point
			Marker3D m = GetNodeOrNull<Marker3D>("Warp" + GameManager.warppos.ToString());
			if (m != null && playa != null)
			{
				playa.Position = m.Position;
				playa.ApplyFloorSnap();
				playa.rotateCamera(m.Rotation);
			}
			else GameManager.PrintDebug("Warp not found:"+Name+" warp position "+ GameManager.warppos.ToString(), GameManager.OutputType.Error);
		}

		// Cleared so the next level load does not reuse this warp.
		GameManager.warppos = 0;

		ModifyTerrain();

		// GD.RandRange with ints includes both ends, so the delay is 30 to 120 seconds.
		howlong = (short)GD.RandRange(30, 120);

		Entities = GetNode<Node3D>("Entities");
		a = GetNode<AudioManager>("/root/AudioManager");

		if (music)
		{
			PlayMusic();
		}

		//spawn 45 to just bounce and maybe move
		PackedScene Buddy = ResourceLoader.Load<PackedScene>("uid://bo1auim1t1q7");
		if (doMoodObjects)
		{
			for (int i = 0; i < moodObjectamt; i++)
			{
				SpawnMoodObject(Buddy, Vector3.Zero);
			}
		}
		// The first registered navigation map is stored in rmap, if any exists.
		if (NavigationServer3D.GetMaps().Count > 0)
		{
			rmap = NavigationServer3D.GetMaps()[0];
		}
		// this game doesnt need to read negative emotions its meant to be therapeutic
		if (screenshader != null && EmotionManager.domEmotion == EmotionManager.Emotion.None)
		{
			GameUI.SetScreenShader(screenshader);
		}
		if (GameManager.mobile || Options.LowGraphics)
		{
			// millions of voxels WONT render. i cant belive i forgot.
			Node n = GetNodeOrNull<Node>("VoxelGI");
			if (n != null) n.QueueFree();
		}
    }

	public void ResetMoodFilter()
	{
		if (GodotObject.IsInstanceValid(GameUI)) GameUI.SetMoodFilter();
	}

	/// <summary>
	/// Example: with howlong 45, the reveal happens on the first physics tick after 45 seconds.
	/// timer then becomes -1, fails the &gt; -1 check and stays there, so the reveal never fires
	/// again.
	/// </summary>
	public override void _PhysicsProcess(double delta)
	{
		// can we just be silly
		if (timer > -1)
		{
			timer += (float)delta;
		}
		if (timer > howlong)
		{
			lucycreator l = GetNodeOrNull<lucycreator>("Shards/lucycreator");
			// The node is only made visible while the GPT save flag is unset.
			if (l != null && !Flags.array[(int)Flags.Saves.GPT]) l.Visible = true;
			timer = -1;
		}
	}

	// plays the music using emotion code
	public void PlayMusic()
	{
		// Each emotion plays its own track id when that id is nonzero and falls back to musicid
		// when it is 0. Every branch passes the same speed, 0.5 and volume.
		switch (EmotionManager.domEmotion)
		{
			//its is now this bad D:
			case EmotionManager.Emotion.Happy:
				if (hmusicid != 0)
				{
					a.Play(hmusicid, musicspeed, 0.5f, musicvolume);
					break;
				}
				a.Play(musicid, musicspeed, 0.5f, musicvolume);
				break;
			case EmotionManager.Emotion.Anger:
				if (amusicid != 0)
				{
					a.Play(amusicid, musicspeed, 0.5f, musicvolume);
					break;
				}
				a.Play(musicid, musicspeed, 0.5f, musicvolume);
				break;
			case EmotionManager.Emotion.Love:
				if (lmusicid != 0)
				{
					a.Play(lmusicid, musicspeed, 0.5f, musicvolume);
					break;
				}
				a.Play(musicid, musicspeed, 0.5f, musicvolume);

				break;
			case EmotionManager.Emotion.Zeal:
				if (zmusicid != 0)
				{
					a.Play(zmusicid, musicspeed, 0.5f, musicvolume);
					break;
				}
				a.Play(musicid, musicspeed, 0.5f, musicvolume);
				break;
			case EmotionManager.Emotion.Stress:
				if (smusicid != 0)
				{
					a.Play(smusicid, musicspeed, 0.5f, musicvolume);
					break;
				}
				a.Play(musicid, musicspeed, 0.5f, musicvolume);
				break;
			case EmotionManager.Emotion.None:
			default:
				a.Play(musicid, musicspeed, 0.5f, musicvolume);
				break;
		}
	}

    public override void _ExitTree()
    {
		if (!GameManager.offline)
		{
			KaiMultiplayer.UserUpdate -= NetworkUpdate;
			KaiMultiplayer.client.ClientDisconnected -= NetworkDisconnected;
			KaiMultiplayer.SkinLoaded -= SkinReload;
			KaiMultiplayer.AbilityUpdate -= AbilityUpdate;
			KaiMultiplayer.UsageUpdate -= UsageUpdate;
			KaiMultiplayer.Meowed -= Meow;
			KaiMultiplayer.Dropped -= Drop;
			// The same seven handlers that _EnterTree subscribed are removed here, so a freed
			// level is not called by later network events.
			KaiMultiplayer.ChangeChannel(multiplayerchannel);
		}
    }

    //Gimmick
    //spawns moodobjects in random spots around
    protected void SpawnMoodObject(PackedScene ps, Vector3 origin)
	{
		// X and Z start as whole numbers in [-moodRadiusX, moodRadiusX] (Z uses moodRadiusZ when
		// it is nonzero), and Y is a height in [lowest, highest].
		Vector3 dir;
		if (moodRadiusZ == 0)
		{
			dir = new Vector3(GD.RandRange(-moodRadiusX, moodRadiusX), GD.RandRange(moodObjectLowestHeight, moodObjectHighestHeight), GD.RandRange(-moodRadiusX, moodRadiusX));
		}
		else
		{
			dir = new Vector3(GD.RandRange(-moodRadiusX, moodRadiusX), GD.RandRange(moodObjectLowestHeight, moodObjectHighestHeight), GD.RandRange(-moodRadiusZ, moodRadiusZ));
		}
		// X and Z are both multiplied by one shared random factor, and Y is left unscaled.
		// Example: radius 30 and distance 3 give X up to ±90. The factor can also be negative or
		// near zero, which mirrors or pulls the point toward origin.
		float range = (float)GD.RandRange(-moodObjectDistance, moodObjectDistance); //to add spread :O
		dir.X *= range;
		dir.Z *= range;
		Array types = Enum.GetValues(typeof(EmotionManager.Emotion)); // get emotion types
		// The emotion is chosen uniformly among all enum values, None included.
		EmotionManager.Emotion random = (EmotionManager.Emotion)types.GetValue(GD.RandRange(0, types.Length - 1));

		moodObject mb = ps.Instantiate<moodObject>();
		mb.emotion = random;
		mb.Position = origin + dir;
		AddChild(mb);
	}

    public virtual void ModifyTerrain()
	{
		// modtype is 0 to 4 inclusive, so a single matching value is a 1 in 5 chance.
		int modtype = GD.RandRange(0, 4);
		// The overlay is chosen by the name of the current scene, not of this node. Scenes not
		// listed here are left unchanged.
		switch (GetTree().CurrentScene.Name)
		{
			case "Factory":
				if (EmotionManager.domEmotion == EmotionManager.Emotion.Stress && modtype == 3)
				{
					Terrain1.MaterialOverlay = ResourceLoader.Load<ShaderMaterial>("uid://b8aro0l6ogttx");
				}
				break;
			case "brisania":
                switch (EmotionManager.domEmotion)
                {
                    case EmotionManager.Emotion.Happy:
                        if (modtype == 1)
                        {
                            Terrain2.MaterialOverlay = ResourceLoader.Load<ShaderMaterial>("uid://cddwd7ro68ywm");
                        }
                        break;
                    case EmotionManager.Emotion.Stress:
                        if (modtype == 2)
                        {
                            Terrain1.MaterialOverlay = ResourceLoader.Load<ShaderMaterial>("uid://b8aro0l6ogttx");
                            Terrain2.MaterialOverlay = ResourceLoader.Load<ShaderMaterial>("uid://cddwd7ro68ywm");
                        }
                        break;
                }
                break;
			case "FakeChess":
			case "Chess":
                // modtype > 2 matches 3 or 4, a 2 in 5 chance when the mood is Happy.
                if (EmotionManager.domEmotion == EmotionManager.Emotion.Happy && modtype > 2)
                {
                    Terrain1.MaterialOverlay = ResourceLoader.Load<ShaderMaterial>("res://Assets/Resources/MoodMats/Arrows.tres");
                }
                break;
		}
	}
}
