/*
 * Mirrors a remote peer's cat on this machine. Each frame it eases the body toward the position,
 * rotation and look direction stored for its id in KaiMultiplayer.transforms, counts how many
 * frames it has stayed still, and picks a walk, idle or sleep animation from that count. _Ready
 * uses id to read the peer's hat, glasses, particle and skin from KaiMultiplayer.peerinfo, so id
 * and username must be set before the node enters the tree. The public activeability byte selects
 * the held item. RefreshAbility shows that item's mesh and pose, and UseAbility replays its effect
 * locally by spawning scenes, drawing, playing sounds, or grabbing a light rigid body that
 * FullGrabber then pulls along every frame.
 */
using Godot;

public partial class NetworkPlayer : CharacterBody3D
{
	Label3D Namelabel;
	/// <summary>
	/// Copied into the name label once in _Ready; changing it afterwards does not update the label.
	/// </summary>
	public string username;
	/// <summary>
	/// Key for this peer in KaiMultiplayer.peerinfo, transforms and customskins; read in _Ready,
	/// every frame in _Process, and by ReloadSkin and the CSShoot branch.
	/// </summary>
	public int id;
	Node3D _Model, Flash;
	Hat remoteHat;
	/// <summary>
	/// Cosmetic choices read from peerinfo in _Ready, kept as the cosmetic enums and cast back to
	/// byte for the Swap calls.
	/// </summary>
	public Hat.Hats curremotehat;
	CosmeticParticles remoteParticle;
	public CosmeticParticles.ParticleType curremotepart;
	Glasses remoteGlasses;
	public Glasses.Types curremoteglasses;
	AnimationPlayer Animation;
	/// <summary>
	/// Frames in a row in which no axis moved more than 0.01; reset to 0 on movement and read by
	/// Animate.
	/// </summary>
	ushort stillframes = 0;
	/// <summary>
	/// Held item, compared against Ability.Equip values cast to byte. After changing it, call
	/// RefreshAbility to update the model; any value without a case there hides the item.
	/// </summary>
	public byte activeability = 0;
	MeshInstance3D itemmodel;
	/// <summary>
	/// Look direction copied from the peer's transform each frame; spawned objects are placed along
	/// its negation, so -looking * 2 is two look-lengths out.
	/// </summary>
	public Vector3 looking;
	Draw3D ThreeDDraw;
	PackedScene sphere,
		square,
		egg,
		coasternode,
		explodeshell,
		catbomb,
		csproj;
	AudioStreamPlayer3D Audio3D;
	AudioManager Audio;
	/// <summary>
	/// Global position of the last coaster node this player placed. Vector3.Zero means none yet, so
	/// the first node gets no previous link.
	/// </summary>
	Vector3 lastcoaster;
	RayCast3D grabber;
	/// <summary>
	/// Rigid body currently held by the Pickup ability, or null when nothing is held.
	/// </summary>
	RigidBody3D grab;
	/// <summary>
	/// Grabbed body's position in itemmodel's local space at pick-up time, so the hold point
	/// follows the item as it moves and turns.
	/// </summary>
	Vector3 relpos;
	ArrayMesh swordmesh,
		pickaxemesh,
		heartwandmesh,
		flagmesh,
		crossbowmesh,
		flightwandmesh,
		spherewandmesh,
		rpgmesh,
		cubewandmesh,
		markermesh,
		coasterwandmesh,
		catwandmesh,
		riflemesh;

	/// <summary>
	/// CacheMeshes must run before RefreshAbility, and Audio3D and Audio before either, because
	/// RefreshAbility assigns cached meshes and can play an equip sound.
	/// </summary>
	public override void _Ready()
	{
		coasternode = GD.Load<PackedScene>("uid://cogkj68olxgtc");
		catbomb = GD.Load<PackedScene>("uid://bs0agnnaxdecv");
		sphere = GD.Load<PackedScene>("uid://o88hgm8b008r");
		square = GD.Load<PackedScene>("uid://doarcwuiyehbh");
		egg = GD.Load<PackedScene>("uid://df78t57wq08c0");
		explodeshell = GD.Load<PackedScene>("uid://ci38o0bjcqbnv");
		csproj = GD.Load<PackedScene>("uid://bq8he8wa0pjqq");

		ThreeDDraw = GetNode<Draw3D>("/root/Draw3d");
		Audio3D = GetNode<AudioStreamPlayer3D>("Audio3D");
		Audio = GetNode<AudioManager>("/root/AudioManager");
		Namelabel = GetNode<Label3D>("UsernameLabel");
		Namelabel.Text = username;

		// Model parts are looked up with GetNodeOrNull, so a scene without the hat, particle or
		// glasses attachment skips that cosmetic step.
		_Model = GetNodeOrNull<Node3D>("RootNode");
		remoteHat = GetNodeOrNull<Hat>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D/hat");

		curremotehat = (Hat.Hats)KaiMultiplayer.peerinfo[id].hat;
		curremoteglasses = (Glasses.Types)KaiMultiplayer.peerinfo[id].glasses;
		if (remoteHat != null)
		{
			remoteHat.SwapHat((byte)curremotehat, false);
		}
		remoteParticle = GetNodeOrNull<CosmeticParticles>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D3/Cosmetic");

		curremotepart = (CosmeticParticles.ParticleType)KaiMultiplayer.peerinfo[id].particle;
		if(remoteParticle != null)
		remoteParticle.SwapParticle((byte)curremotepart, false);
		remoteGlasses = GetNodeOrNull<Glasses>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D4/glasses");

		if (remoteGlasses != null)
		{
			remoteGlasses.SwapGlasses((byte)curremoteglasses, false);
		}

		ReloadSkin();

		Animation = GetNodeOrNull<AnimationPlayer>("RootNode/AnimationPlayer");

		itemmodel = GetNodeOrNull<MeshInstance3D>("RootNode/Item");
		Flash = GetNodeOrNull<Node3D>("RootNode/SpotLight3D");

		// Snaps to the last known position so _Process does not start lerping from wherever the
		// node was spawned.
		if (KaiMultiplayer.transforms.ContainsKey(id))
			GlobalPosition = KaiMultiplayer.transforms[id].Pos;

        CacheMeshes();


        grabber = GetNode<RayCast3D>("RootNode/Grabber");
        RefreshAbility();
	}

    /// <summary>
    /// Lerping 0.2 per frame closes a fifth of the remaining gap: 10 units away becomes 8 after one
    /// frame and 6.4 after two. The rotation slerps a quarter of the way each frame. Neither rate
    /// is scaled by delta, so the smoothing speed follows the frame rate.
    /// </summary>
    public override void _Process(double delta)
	{
        Vector3 OldPosition = GlobalPosition;
        if (KaiMultiplayer.transforms.ContainsKey(id))
        {
            GlobalPosition = GlobalPosition.Lerp(KaiMultiplayer.transforms[id].Pos, 0.2f);
            Quaternion NOW = Quaternion;
            // Rot holds Euler angles, so it is turned into a quaternion for the slerp.
            Quaternion TO = Quaternion.FromEuler(KaiMultiplayer.transforms[id].Rot);
            Quaternion = NOW.Slerp(TO, 0.25f);
            looking = KaiMultiplayer.transforms[id].Look;
        }

        // Movement is measured per axis on absolute coordinates. A step from x = 2 to x = 2.5
        // gives 0.5 and resets the count, while a change under 0.01 on every axis counts as still.
        Vector3 moved = (GlobalPosition.Abs() - OldPosition.Abs()).Abs();
        if (moved.X > 0.01f || moved.Y > 0.01f || moved.Z > 0.01f)
        {
            stillframes = 0;
        }
        else if (stillframes < ushort.MaxValue)
        {
            // Counts frames spent still, up to the ushort's top, so a long sleep stays asleep.
            stillframes++;
        }

        if (Animation != null)
            Animate();
		
        // IsInstanceValid is false for both null and freed bodies, so a grabbed body that was
        // destroyed stops being driven.
        if (GodotObject.IsInstanceValid(grab))
            FullGrabber();
    }

    /// <summary>
    /// Below 5 still frames, walk is requested every frame at 1.5 speed. Later stages start only
    /// when nothing is playing, so the current clip finishes first; at 700 still frames, B_idle
    /// begins once the running clip ends. At exactly 5, 600 or 900 no branch matches, and nothing
    /// new starts that frame.
    /// </summary>
    void Animate()
    {
        if (stillframes < 5)
        {
            Animation.Play("A_walk", -1, 1.5f);
        }
        else if (stillframes > 5 && stillframes < 600 && !Animation.IsPlaying())
        {
            Animation.Play("A_idle", -1, 0.7f);
        }
        else if (stillframes > 600 && stillframes < 900 && !Animation.IsPlaying())
        {
            Animation.Play("B_idle", -1, 1f);
        }
        else if (stillframes > 900 && !Animation.IsPlaying())
        {
            Animation.Play("C_Sleep", -1, 1);
        }
    }

    /// <summary>
    /// Fills the mesh fields that RefreshAbility assigns to itemmodel; called once from _Ready.
    /// </summary>
    void CacheMeshes()
    {
        swordmesh = ResourceLoader.Load<ArrayMesh>("uid://2ocn3tjdinug");
        pickaxemesh = ResourceLoader.Load<ArrayMesh>("uid://emmcqw0uw2us");
        heartwandmesh = ResourceLoader.Load<ArrayMesh>("uid://dnaxu70i5ljs0");
        crossbowmesh = ResourceLoader.Load<ArrayMesh>("uid://de1h72i0xre7d");
        flightwandmesh = ResourceLoader.Load<ArrayMesh>("uid://bnk3ensb6tjgr");
        spherewandmesh = ResourceLoader.Load<ArrayMesh>("uid://dis5mp84ldwsf");
        rpgmesh = ResourceLoader.Load<ArrayMesh>("uid://b8rrqvv3f7low");
        cubewandmesh = ResourceLoader.Load<ArrayMesh>("uid://dwnkfpn2psilp");
        markermesh = ResourceLoader.Load<ArrayMesh>("uid://cah7o0m3g0v5e");
        coasterwandmesh = ResourceLoader.Load<ArrayMesh>("uid://1a46ge3xq13");
        catwandmesh = ResourceLoader.Load<ArrayMesh>("uid://bpxr6qjfx0lry");
        riflemesh = ResourceLoader.Load<ArrayMesh>("uid://ctmipk7m6ecg1");
    }

    /// <summary>
    /// Each case sets the mesh, a rotation in degrees and a uniform scale for its item; only Sword
    /// and Flashlight also play a sound. Nothing happens when itemmodel is missing or freed. No
    /// case turns Flash off, so switching away from the Flashlight leaves the light as it was.
    /// </summary>
    public void RefreshAbility()
	{
		if (GodotObject.IsInstanceValid(itemmodel))
		{
			switch (activeability)
			{
				// Items without a case here, such as Pickup and CSShoot, show no model.
				default:
					itemmodel.Visible = false;
					break;
				case (byte)Ability.Equip.Sword:
					itemmodel.Visible = true;
					itemmodel.Mesh = swordmesh;
					itemmodel.RotationDegrees = new Vector3(25, 0, 0);
					itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.SwordEquip);
                    Audio3D.Play();
					break;
				case (byte)Ability.Equip.Pickaxe:
					itemmodel.Visible = true;
					itemmodel.Mesh = pickaxemesh;
					itemmodel.RotationDegrees = new Vector3(25, 90, 0);
					itemmodel.Scale = new Vector3(0.1f, 0.1f, 0.1f);
					break;
				case (byte)Ability.Equip.Heartwand:
					itemmodel.Visible = true;
					itemmodel.Mesh = heartwandmesh;
					itemmodel.RotationDegrees = new Vector3(0, -90, 45);
					itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
					break;
				case (byte)Ability.Equip.Flag:
					itemmodel.Visible = true;
					// Flag, Moneybag and Flashlight load their mesh each time they are equipped instead
					// of using the cache.
					itemmodel.Mesh = GD.Load<ArrayMesh>("uid://boi8do050gjqw");
					itemmodel.RotationDegrees = new Vector3(0, -90, 30);
					itemmodel.Scale = new Vector3(0.05f, 0.05f, 0.05f);
					break;
				case (byte)Ability.Equip.Crossbow:
					itemmodel.Visible = true;
					itemmodel.Mesh = crossbowmesh;
					itemmodel.RotationDegrees = new Vector3(0, -180, 0);
					itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
					break;
				case (byte)Ability.Equip.Flight:
					itemmodel.Visible = true;
					itemmodel.Mesh = flightwandmesh;
					itemmodel.RotationDegrees = new Vector3(0, -90, 45);
					itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
					break;
				case (byte)Ability.Equip.Spherewand:
					itemmodel.Visible = true;
					itemmodel.Mesh = spherewandmesh;
					itemmodel.RotationDegrees = new Vector3(-37, 0, 0);
					itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
					break;
				case (byte)Ability.Equip.Moneybag:
					itemmodel.Visible = true;
					itemmodel.Mesh = GD.Load<ArrayMesh>("uid://cnmlmnghrd3w4");
					itemmodel.RotationDegrees = new Vector3(0, -90, 45);
					itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
					break;
				case (byte)Ability.Equip.RPG:
					itemmodel.Visible = true;
					itemmodel.Mesh = rpgmesh;
					itemmodel.RotationDegrees = new Vector3(0, -90, 0);
					itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
					break;
				case (byte)Ability.Equip.Cubewand:
					itemmodel.Visible = true;
                    itemmodel.Mesh = cubewandmesh;
                    itemmodel.RotationDegrees = new Vector3(0, -90, 40);
					itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
					break;
				case (byte)Ability.Equip.Marker:
					itemmodel.Visible = true;
					itemmodel.Mesh = markermesh;
					itemmodel.RotationDegrees = new Vector3(0, -90, 40);
					itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
					break;
				case (byte)Ability.Equip.Coaster:
					itemmodel.Visible = true;
                    itemmodel.Mesh = coasterwandmesh;
                    itemmodel.RotationDegrees = new Vector3(0, -90, 40);
					itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
					break;
				case (byte)Ability.Equip.Catwand:
					itemmodel.Visible = true;
                    itemmodel.Mesh = catwandmesh;
                    itemmodel.RotationDegrees = new Vector3(0, -90, 40);

					itemmodel.Scale = Vector3.One * 0.25f;
					break;
				case (byte)Ability.Equip.Rifle:
					itemmodel.Visible = true;
                    itemmodel.Mesh = riflemesh;
                    itemmodel.RotationDegrees = new Vector3(0, -90, 0);
                    itemmodel.Scale = Vector3.One * 0.5f;

                    break;
				case (byte)Ability.Equip.Flashlight:
					itemmodel.Visible = true;
					itemmodel.Mesh = GD.Load<ArrayMesh>("uid://dlal32383y2ib");
					itemmodel.RotationDegrees = new Vector3(85.7f, 65.2f, -118.6f);
					// Equipping the Flashlight forces the light on. Flash is not null-checked here, but
					// it is checked when the item is used.
					Flash.Visible = true;
					Audio3D.Stream = Audio.GetStream(AudioManager.Ids.ButtonPush);
					Audio3D.Play();
					itemmodel.Scale = Vector3.One * 0.15f;
					break;
			}
		}
	}

	/// <summary>
	/// Sends the held body the vector from its origin to the hold point, which is relpos mapped
	/// back to global through itemmodel. For example, a hold point at (0,2,0) and a body at (0,1,0)
	/// give (0,1,0). Because this is a dynamic Call, the body's script must provide UpdateV.
	/// </summary>
	void FullGrabber()
	{
		if (GodotObject.IsInstanceValid(grab))
		{
			Vector3 BoneToRigidbody = itemmodel.ToGlobal(relpos) - (grab.GlobalTransform.Origin);
			grab.Call("UpdateV", BoneToRigidbody);
		}
	}

    /// <summary>
    /// Replays the current item's effect for this remote player. It returns early when there is no
    /// item model, except for CSShoot, which spawns from the peer's synced position instead of the
    /// item. Items without a case, such as Flag and Moneybag, do nothing.
    /// </summary>
    public void UseAbility()
    {
        if (!GodotObject.IsInstanceValid(itemmodel) && activeability != (byte)Ability.Equip.CSShoot)
            return;

        switch (activeability)
        {
            case (byte)Ability.Equip.Pickup:
                // Pickup toggles. With nothing held it tries to pick up what the ray hits;
                // otherwise it releases the held body. A zero UpdateV is sent before the reference
                // is cleared so the body stops being pulled.
                if (grab == null)
                {
                    grabber.ForceRaycastUpdate();

                    if (!grabber.IsColliding())
                        break;

                    var node = grabber.GetCollider() as Node3D;
                    // Only RigidBody3D nodes in the Pickup group with mass under 9 pass, so the
                    // cast on the next lines yields a body.
                    if (!CanBePicked(node))
                        break;

                    // The offset is stored in item space so FullGrabber can keep the body at the
                    // same spot relative to the item.
                    relpos = itemmodel.ToLocal(node.GlobalPosition);
                    grab = node as RigidBody3D;
                    // A small upward impulse of 0.1 nudges the body as it is taken.
                    grab.ApplyCentralImpulse(Vector3.Up * 0.1f);
                    break;
                }

                if (GodotObject.IsInstanceValid(grab))
                    grab.Call("UpdateV", Vector3.Zero);
                grab = null;
                break;
            case (byte)Ability.Equip.Sword:
                {
                    // Tweens the item's X rotation up by 10 over one second, linearly. Rotation is
                    // in radians, so this is about 1.6 turns. The slash sound plays when the tween
                    // finishes, not at the start.
                    var tween = GetTree().CreateTween();
                    tween.TweenProperty(itemmodel, "rotation",
                            new Vector3(itemmodel.Rotation.X + 10f, itemmodel.Rotation.Y, itemmodel.Rotation.Z), 1.0)
                        .SetTrans(Tween.TransitionType.Linear);
                    tween.Finished += () =>
                    {
                        Audio3D.Stream = Audio.GetStream(AudioManager.Ids.SwordSlash);
                        Audio3D.Play();
                    };
                    break;
                }
            case (byte)Ability.Equip.Pickaxe:
                {
                    // Same swing as the sword, with no sound.
                    GetTree().CreateTween().TweenProperty(itemmodel, "rotation",
                            new Vector3(itemmodel.Rotation.X + 10f, itemmodel.Rotation.Y, itemmodel.Rotation.Z), 1.0)
                        .SetTrans(Tween.TransitionType.Linear);
                    break;
                }
            case (byte)Ability.Equip.Heartwand:
                {
                    var spawnitem = egg.Instantiate<Hold>();
                    // Position is set before AddChild under the current scene, using the global
                    // point two look-lengths along -looking.
                    spawnitem.Position = itemmodel.GlobalPosition + -looking * 2;
                    GetTree().CurrentScene.AddChild(spawnitem);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.ObjectCreate);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.Crossbow:
                {
                    // Draws a hot pink trace 25 look-lengths long from the item along -looking.
                    ThreeDDraw.drawLine(itemmodel.GlobalPosition, (itemmodel.GlobalPosition + -looking * 25),
                        Colors.HotPink, 0.15f);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.PewPew);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.Flight:
                // Flight only plays a sound; the movement itself arrives through the synced
                // transform.
                Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Dash);
                Audio3D.Play();
                break;
            case (byte)Ability.Equip.Spherewand:
                {
                    var spawnitem = sphere.Instantiate<Hold>();
                    spawnitem.Position = itemmodel.GlobalPosition + -looking * 2;
                    GetTree().CurrentScene.AddChild(spawnitem);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.ObjectCreate);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.RPG:
                {
                    var spawnitem = catbomb.Instantiate<missile>();

                    spawnitem.Position = itemmodel.GlobalPosition;
                    var TV = spawnitem.Basis;
                    // Only the basis Z column is replaced with looking, and the X and Y columns
                    // keep their instantiated values.
                    TV.Z = looking;
                    spawnitem.Basis = TV;
                    GetTree().CurrentScene.AddChild(spawnitem);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Launch);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.Cubewand:
                {
                    var spawnitem = square.Instantiate<Hold>();
                    spawnitem.Position = itemmodel.GlobalPosition + -looking * 2;
                    GetTree().CurrentScene.AddChild(spawnitem);
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.ObjectCreate);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.Marker:
                {
                    ThreeDDraw.drawCircle(itemmodel.GlobalPosition + -looking * 2, 3.5f, 0.5f);
                    break;
                }
            case (byte)Ability.Equip.Coaster:
                {
                    var spawnitem = coasternode.Instantiate<CoasterNode>();
                    spawnitem.Position = itemmodel.GlobalPosition + -looking * 2;
                    Node scene = GetTree().CurrentScene;
                    // Every node after the first gets previous set to the node placed before it,
                    // which links them into a chain.
                    if (lastcoaster != Vector3.Zero)
                    {
                        spawnitem.previous = lastcoaster;
                    }

                    scene.AddChild(spawnitem);

                    // Read after AddChild, so GlobalPosition is taken once the node is in the
                    // tree.
                    lastcoaster = spawnitem.GlobalPosition;
                    Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Coaster);
                    Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.Rifle:
                {
                    var spawnitem = explodeshell.Instantiate<ExplosiveShell>();
                    // The shell starts half a look-length out from the item.
                    spawnitem.Position = itemmodel.GlobalPosition + -looking * 0.5f;
                    GetTree().CurrentScene.AddChild(spawnitem);
                    var TV = spawnitem.Basis;
                    TV.Z = looking;
                    spawnitem.Basis = TV;
                    // The position and origin here are the same point, so tv works out to -looking
                    // * 7.5; with looking (0,0,1) that is (0,0,-7.5).
                    var tv = spawnitem.GlobalPosition + -looking * 7.5f - spawnitem.GlobalTransform.Origin;
                    spawnitem.UpdateTV(tv);
                    break;
                }
            case (byte)Ability.Equip.Flashlight:
                {
                    if(Flash != null)
                    Flash.Visible = !Flash.Visible;
					Audio3D.Stream = Audio.GetStream(AudioManager.Ids.ButtonPush);
					Audio3D.Play();
                    break;
                }
            case (byte)Ability.Equip.CSShoot:
                {
                    var spawnitem = csproj.Instantiate<CsProj>();
					// Marked hostile and given speed 0.8, and spawned at the peer's synced
					// position rather than at an item.
					spawnitem.hostile = true;
                    var TV = spawnitem.Basis;
                    TV.Z = looking;
                    spawnitem.Basis = TV;
                    spawnitem.speed = 0.8f;
                    spawnitem.Position = KaiMultiplayer.transforms[id].Pos;
                    if (GodotObject.IsInstanceValid(spawnitem))
                        GetTree().CurrentScene.AddChild(spawnitem);
                    break;
                }
        }
    }

    /// <summary>
    /// The int RandRange includes both ends, so each of the six meows has a one-in-six chance and
    /// default is never reached.
    /// </summary>
    public void Meow()
	{
		switch (GD.RandRange(0, 5))
		{
			default:
				break;
			case 0:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow1); 
				Audio3D.Play();
				break;
			case 1:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow2);
				Audio3D.Play(); 
				break;
			case 2:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow3);
				Audio3D.Play(); 
				break;
			case 3:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow4);
				Audio3D.Play(); 
				break;
			case 4:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow5);
				Audio3D.Play(); 
				break;
			case 5:
				Audio3D.Stream = Audio.GetStream(AudioManager.Ids.Meow6);
				Audio3D.Play(); 
				break;
		}
	}
	/// <summary>
	/// Works on a shallow copy of the cat mesh's first active material, so the skin applies to this
	/// player's override only. The base texture comes from skinsArray, indexed by the peer's skin
	/// number, and a custom skin stored for this id replaces it. The cast requires that material to
	/// be a StandardMaterial3D.
	/// </summary>
	public void ReloadSkin()
	{
		MeshInstance3D CatMesh = GetNodeOrNull<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");

		if (CatMesh != null)
		{
			var matdupe = (StandardMaterial3D)GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").GetActiveMaterial(0).Duplicate(false);
			matdupe.AlbedoTexture = ResourceLoader.Load<CompressedTexture2D>(GameManager.skinsArray[KaiMultiplayer.peerinfo[id].skin]);
			if (KaiMultiplayer.customskins.ContainsKey(id))
			{
				matdupe.AlbedoTexture = KaiMultiplayer.customskins[id];
			}
			CatMesh.MaterialOverride = matdupe;
		}
	}

	/// <summary>
	/// A mass of exactly 9 or more is refused, as is any node outside the Pickup group or any node
	/// that is not a RigidBody3D.
	/// </summary>
	private bool CanBePicked(Node3D Query)
	{
		if (Query.IsInGroup("Pickup"))
		{
			if (Query is RigidBody3D)
			{
				if ((Query as RigidBody3D).Mass < 9)
				{
					return true;
				}
				else return false;
			}
			else return false;
		}
		else return false;
	}
}
