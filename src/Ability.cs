/*
 * Gives the player node its equippable tools: it keeps the active tool, lets the player cycle
 * through a shared unlocked list, and runs the active tool's handler once per physics tick.
 * Handlers share one cooldown timer and one Grabber raycast, and each handler retargets the ray
 * before reading it. RefreshAbility must follow every change of activeability: it reports the tool
 * to the network, emits AbilityChanged, and restyles the held item model. The Pickup tool also
 * keeps a held rigid body in grab between ticks, steering it toward a point fixed in the camera's
 * frame until it is dropped or thrown.
 */
using Godot;
using System.Collections.Generic;

public partial class Ability : Node3D
{
	[Signal] public delegate void AbilityChangedEventHandler();
	/// <summary>
	/// Backed by a byte so the active tool can be sent as one byte by RefreshAbility; values from
	/// 250 up lie above the 100 limit that gates tool switching.
	/// </summary>
	public enum Equip : byte
		{
		Pickup = 0,
		Sword = 1,
		Pickaxe = 2,
		Heartwand = 3,
		Crossbow = 4,
		Flight = 5,
		Spherewand = 6,
		RPG = 7,
		Cubewand = 8,
		Marker = 9,
		Coaster = 10,
		Catwand = 11,
		Rifle = 12,
		// Tools the tutorial hands out for its last free-play step; no handler of their own.
		Dash = 13,
		Orb = 14,
		PopcornGun = 15,
		Grapple = 16,
		Starbolt = 17,
		Ball = 18,

		/// <summary>
		/// These values exceed 100, so while one of them is active the switchup and switchdown
		/// inputs are ignored.
		/// </summary>
		Flashlight = 250,
		Cross = 251,
		CSShoot = 252,
		Moneybag = 253,
		Vehicle = 254,

		Flag = 255
		}

	
	byte abilitymax = 11;
	Draw3D ThreeDDraw;
	public Equip activeability;
	public Equip lastability;
	/// <summary>
	/// Static, so every Ability instance cycles through the same list, in this order; the switch
	/// inputs wrap around its ends.
	/// </summary>
	public static List<Equip> unlocked = new List<Equip>
	{
	Equip.Pickup,
	Equip.Heartwand,
	Equip.Flight,
	Equip.Spherewand,
	Equip.Cubewand,
	Equip.Coaster,
	Equip.Marker,
	Equip.Rifle
	};
	/// <summary>
	/// Position of the held body in spring_arm's local space, taken at pickup so the hold point
	/// turns with the camera.
	/// </summary>
	Vector3 relpos;
	RayCast3D Grabber;
	/// <summary>
	/// The body being carried, or null when the Pickup tool holds nothing.
	/// </summary>
	RigidBody3D grab;
	Node3D spring_arm;
	Node3D light;
	MeshInstance3D itemmodel;
	Enemy laste;
	AudioManager audio;
	/// <summary>
	/// Seconds until the next use; shared by every handler, decremented each tick, and may go below
	/// zero since handlers only test for &lt;= 0.
	/// </summary>
	public float cooldown = 0;
	player playa;
	[Export] PackedScene sphere;
	[Export] PackedScene square;
	[Export] PackedScene egg;
	[Export] GpuParticles3D crossbowparts;
	PackedScene catbomb;
	PackedScene coasternode;
	PackedScene explodeshell;
	/// <summary>
	/// Global position of the last placed coaster node; Vector3.Zero means none has been placed
	/// yet.
	/// </summary>
	Vector3 lastcoaster;
	/// <summary>
	/// Position in unlocked of the active tool, moved only by the switch inputs.
	/// </summary>
	int index = 0;
	Sprite3D meowtutorial;

	public override void _Ready()
	{
		meowtutorial = GetNode<Sprite3D>("MeowTutorial");
		ThreeDDraw = GetNode<Draw3D>("/root/Draw3d");
		audio = GetNode<AudioManager>("/root/AudioManager");
		itemmodel = GetNode<MeshInstance3D>("%RootNode/Item");
		Grabber = GetNode<RayCast3D>("%RootNode/Grabber");
		
		// spring_arm is the aim frame: its -Z axis is the shooting and placing direction, and its
		// local space stores the hold point.
		if (!GameManager.VRmode)
		{
			spring_arm = GetNode<Node3D>("%Gimbal");  //camera orbit node
		} else
		{
			spring_arm = GetNode<Node3D>("%XROrigin3D/XRCamera3D");
		}

		// The parent must be a player node, or this cast throws.
		playa = (player)GetParent();
		catbomb = ResourceLoader.Load<PackedScene>("uid://bs0agnnaxdecv");
		coasternode = ResourceLoader.Load<PackedScene>("uid://cogkj68olxgtc");
		explodeshell = ResourceLoader.Load<PackedScene>("uid://ci38o0bjcqbnv");
		// Both the first-person and third-person rays skip the player's own body, so they cannot
		// hit it whichever one ChangeGrabber makes active.
		GetNode<RayCast3D>("%Gimbal/FP/Grabber").AddException(playa);
		GetNode<RayCast3D>("%RootNode/Grabber").AddException(playa);
		// Meshes must be cached before RefreshAbility below, which assigns them to the item model.
		CacheMeshes();
		light = GetParent().GetNode<SpotLight3D>("RootNode/SpotLight3D"); //light

		RefreshAbility();
	}

	/// <summary>
	/// Only one of the two rays stays enabled; the new ray keeps its own TargetPosition, which
	/// handlers reset before they cast.
	/// </summary>
	public void ChangeGrabber(bool firstperson)
	{
		if (firstperson)
		{
			Grabber.Enabled = false;
			Grabber = GetNode<RayCast3D>("%Gimbal/FP/Grabber");
			Grabber.Enabled = true;
		}
		else
		{
			Grabber.Enabled = false;
			Grabber = GetNode<RayCast3D>("%RootNode/Grabber");
			Grabber.Enabled = true;
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (cooldown > 0)
		{
			cooldown -= (float)delta;
		}

		// Cross shares the sword handler; Moneybag, Vehicle, Flag, CSShoot and the tutorial tools
		// fall to default and do nothing here.
		switch (activeability)
		{
			case Equip.Pickup:
				HandleGrabber();
				break;

			case Equip.Cross:
				HandleSword();
				break;

			case Equip.Sword:
				HandleSword();
				break;
			case Equip.Pickaxe:
				HandlePickaxe();
				break;
			case Equip.Heartwand:
				HandleHeartwand();
				break;
			case Equip.Crossbow:
				HandleCrossbow();
				break;
			case Equip.Flight:
				HandleFlight();
				break;
			case Equip.Spherewand:
				HandleSpherewand();
				break;
			case Equip.RPG:
				HandleRPG();
				break;
			case Equip.Cubewand:
				HandleCubewand();
				break;
			case Equip.Marker:
				HandleMarker();
				break;
			case Equip.Coaster:
				HandleCoaster();
				break;
			case Equip.Catwand:
				HandleCatwand();
				break;
			case Equip.Flashlight:
				HandleFlashlight();
				break;
			case Equip.Rifle:
				HandleRifle();
				break;
			default:
				break;
		}

		// Example: Flashlight is 250, so while it is active this test fails and switching is
		// locked; Rifle at 12 passes.
		if ((byte)activeability <= 100)
		{
			if (unlocked.Count >= 1)
			{
				if (Input.IsActionJustPressed("switchup"))
				{
					lastability = activeability;

					// Wraps forward: with the eight default entries, index 7 goes back to 0
					// (Pickup).
					if (index < unlocked.Count - 1)
					{
						index++;
						activeability = unlocked[index];
					}
					else {
						index = 0;
						activeability = unlocked[index];
					}
					RefreshAbility();
					// RefreshAbility already plays SwordEquip for the sword, so switching up to it
					// plays the sound twice.
					if (activeability == Equip.Sword)
					{
						audio.Play((int)AudioManager.Ids.SwordEquip);
					}

				}


				if (Input.IsActionJustPressed("switchdown"))
				{
					lastability = activeability;
					// Wraps backward: from index 0 it jumps to the last entry, Rifle with the
					// default list.
					if (index > 0)
					{
						index--;
						activeability = unlocked[index];
					}
					else {
						index = unlocked.Count - 1;
						activeability = unlocked[index];
					}
					RefreshAbility();
				}
			}
		}

		// Uses whatever length the active handler last gave the Grabber ray, so NPC reach depends
		// on the equipped tool.
		if (Input.IsActionJustPressed("meow"))
		{
			if (Grabber.IsColliding())
			{
				GodotObject m = Grabber.GetCollider();
				if (m.HasMethod("NpcInteract"))
				{
					m.CallDeferred("NpcInteract");
				}
			}
		}

	}

	void HandleGrabber()
	{
		// Reset every tick because the sword, pickaxe, coaster and crossbow handlers change the
		// ray's length.
		Grabber.TargetPosition = new Vector3(0, 0, -1);
		if (grab == null)
		{
			OnEmptyGrabber();
		}
		else
		{
			OnFullGrabber();
		}
	}

	void OnEmptyGrabber()
	{
		Node3D thisobj = (Node3D)Grabber.GetCollider();

		if (thisobj != null)
		{
			OnGrabberCollision(thisobj);
		}
	}


	void OnFullGrabber()
	{
		Vector3 hitpos = Vector3.Zero;
		Vector3 thrust;

		// The held body may have been freed elsewhere; if so the hold is dropped instead of
		// steered.
		if (GodotObject.IsInstanceValid(grab))
		{
			hitpos = spring_arm.ToGlobal(relpos);
			// thrust is the offset from the body to the hold point, sent every tick so UpdateV can
			// pull the body after the camera.
			thrust = hitpos - grab.GlobalTransform.Origin;
			grab.Call("UpdateV", thrust);
		}
		else
		{
			LetGo();
		}

		// Pressing interact while holding drops the body; the next tick takes the empty path
		// again.
		if (Input.IsActionJustPressed("interact"))
		{
			LetGo();
			if (!GameManager.offline)
			{
				KaiMultiplayer.SendAbilUsage();
			}
		}

		// A throw aims 7.5 units past the hold point along the camera forward (-Z), minus the
		// body's position. For example, a hold point at the body plus forward (0,0,-1) gives a
		// throw velocity of (0,0,-7.5). If interact dropped the body earlier this same tick, there
		// is nothing left to throw.
		if (Input.IsActionJustPressed("meow") && grab != null)
		{
			Throw(hitpos + (-spring_arm.GlobalTransform.Basis.Z * 7.5f) - grab.GlobalTransform.Origin);
		}
	}

	void LetGo()
	{
		// Clears grab even when the body is gone, so the Pickup tool returns to its empty state.
		if (GodotObject.IsInstanceValid(grab))
		{
			grab.Call("UpdateV", Vector3.Zero);
		}

		grab = null;
	}

	/// <summary>
	/// Sends the throw velocity first, then clears the hold pull, then forgets the body.
	/// </summary>
	void Throw(Vector3 linear_vel)
	{
		grab.Call("UpdateTV", linear_vel);
		grab.Call("UpdateV", Vector3.Zero);
		grab = null;
	}

	void OnGrabberCollision(Node3D col)
	{

		if (CanBePicked(col) && Input.IsActionJustPressed("interact"))
		{
			if (!GameManager.offline)
			{
				KaiMultiplayer.SendAbilUsage();
			}
			// Storing the position in spring_arm space rather than world space keeps the same
			// offset in front of the camera as it turns.
			relpos = spring_arm.ToLocal(col.GlobalTransform.Origin);
			grab = (RigidBody3D)col;
			grab.ApplyCentralImpulse(Vector3.Up * 0.1f); //nudges it so it doesn't fall
		}
	}
	void HandleCatwand()
	{

	}
	void HandleRifle()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
			if (!GameManager.offline)
			{
				KaiMultiplayer.SendAbilUsage();
			}

			ExplosiveShell bombs = explodeshell.Instantiate<ExplosiveShell>();
			// Spawned half a unit in front of the item model and given the gimbal's basis.
			bombs.Position = itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 0.5f);
			bombs.Basis = spring_arm.Basis;
			GetTree().CurrentScene.AddChild(bombs);
			// Position and origin cancel, leaving forward times 7.5; a forward of (0,0,-1) gives
			// (0,0,-7.5).
			Vector3 ctarget = bombs.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 7.5f) - bombs.GlobalTransform.Origin;
			bombs.UpdateTV(ctarget);
			cooldown = 0.1f;
		}
	}

	/// <summary>
	/// True only for a RigidBody3D in the "Pickup" group with mass under 9; a mass of 8.9 passes
	/// and exactly 9 fails.
	/// </summary>
	bool CanBePicked(Node3D Query)
	{
		if (Query.IsInGroup("Pickup"))
		{
			RigidBody3D hold = Query as RigidBody3D;
			if (hold != null)
			{
				if (hold.Mass < 9)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}
	ArrayMesh swordmesh;
	ArrayMesh pickaxemesh;
	ArrayMesh heartwandmesh;
	ArrayMesh flagmesh;
	ArrayMesh crossbowmesh;
	ArrayMesh flightwandmesh;
	ArrayMesh spherewandmesh;
	ArrayMesh rpgmesh;
	ArrayMesh cubewandmesh;
	ArrayMesh markermesh;
	ArrayMesh coasterwandmesh;
	ArrayMesh catwandmesh;
	ArrayMesh riflemesh;

	/// <summary>
	/// Loaded once at startup; the moneybag, flag and flashlight meshes are loaded each time
	/// RefreshAbility selects them.
	/// </summary>
	private void CacheMeshes()
	{
		swordmesh = ResourceLoader.Load<ArrayMesh>("uid://2ocn3tjdinug");
		pickaxemesh = ResourceLoader.Load<ArrayMesh>("uid://emmcqw0uw2us");
		heartwandmesh = ResourceLoader.Load<ArrayMesh>("uid://dnaxu70i5ljs0");
		crossbowmesh = ResourceLoader.Load<ArrayMesh>("uid://de1h72i0xre7d");
		flightwandmesh = ResourceLoader.Load<ArrayMesh>("uid://bp2i450ly7wqp");
		spherewandmesh = ResourceLoader.Load<ArrayMesh>("uid://dis5mp84ldwsf");
		rpgmesh = ResourceLoader.Load<ArrayMesh>("uid://b8rrqvv3f7low");
		cubewandmesh = ResourceLoader.Load<ArrayMesh>("uid://dwnkfpn2psilp");
		markermesh = ResourceLoader.Load<ArrayMesh>("uid://cah7o0m3g0v5e");
		coasterwandmesh = ResourceLoader.Load<ArrayMesh>("uid://1a46ge3xq13");
		catwandmesh = ResourceLoader.Load<ArrayMesh>("uid://bpxr6qjfx0lry");
		riflemesh = ResourceLoader.Load<ArrayMesh>("uid://ctmipk7m6ecg1");
	}

	public void RefreshAbility()
	{
		// Sent whenever the client is connected, unlike ability usage, which checks
		// GameManager.offline.
		if (KaiMultiplayer.client.IsConnected)
		{
			KaiMultiplayer.SendAbility((byte)activeability);
		}

		// Emitted before the model is restyled, so listeners see the new activeability but the old
		// mesh.
		EmitSignal(SignalName.AbilityChanged);
		switch (activeability)
		{
			case Equip.Pickup:
				itemmodel.Visible = false;
				break;

			case Equip.Sword:


                {
				itemmodel.Visible = true;
				itemmodel.Mesh = swordmesh;
				itemmodel.RotationDegrees = new Vector3(25, 0, 0);
				itemmodel.Scale = Vector3.One * 0.25F;
				audio.Play((int)AudioManager.Ids.SwordEquip);

				break;
			}
            case Equip.Moneybag:
                {
                    itemmodel.Visible = true;
                    itemmodel.Mesh = ResourceLoader.Load<ArrayMesh>("uid://cnmlmnghrd3w4");
                    itemmodel.RotationDegrees = new Vector3(0, -90, 45);
                    itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
                    break;
                }
            case Equip.Pickaxe:
				itemmodel.Visible = true;
				itemmodel.Mesh = pickaxemesh;
				itemmodel.RotationDegrees = new Vector3(25, 90, 0);
				itemmodel.Scale = new Vector3(0.1f, 0.1f, 0.1f);
				break;

            case Equip.Heartwand:
				itemmodel.Visible = true;
				itemmodel.Mesh = heartwandmesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 45);
				itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
				break;
            case Equip.Flag:
                {
                    itemmodel.Visible = true;
                    itemmodel.Mesh = ResourceLoader.Load<ArrayMesh>("uid://boi8do050gjqw");
                    itemmodel.RotationDegrees = new Vector3(0, -90, 30);
                    itemmodel.Scale = new Vector3(0.05f, 0.05f, 0.05f);
                    break;
                }
            case Equip.Crossbow:
				itemmodel.Visible = true;
				itemmodel.Mesh = crossbowmesh;
				itemmodel.RotationDegrees = new Vector3(0, -180, 0);
				itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
				break;

            case Equip.Flight:
                itemmodel.Visible = true;
                itemmodel.Mesh = flightwandmesh;
                itemmodel.RotationDegrees = new Vector3(0, -90, 45);
                itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
                break;

            case Equip.Spherewand:
				itemmodel.Visible = true;
				itemmodel.Mesh = spherewandmesh;
				itemmodel.RotationDegrees = new Vector3(-37, 0, 0);
				itemmodel.Scale = new Vector3(0.15f, 0.15f, 0.15f);
				break;
			case Equip.RPG:
				itemmodel.Visible = true;
				itemmodel.Mesh = rpgmesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 0);
				itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
				break;
			case Equip.Cubewand:
				itemmodel.Visible = true;
				itemmodel.Mesh = cubewandmesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 40);
				itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
				break;
			case Equip.Marker:
				itemmodel.Visible = true;
				itemmodel.Mesh = markermesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 40);
				itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
				break;
			case Equip.Coaster:
				itemmodel.Visible = true;
				itemmodel.Mesh = coasterwandmesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 40);
				itemmodel.Scale = new Vector3(0.5f, 0.5f, 0.5f);
				break;
			case Equip.Catwand:
				itemmodel.Visible = true;
				itemmodel.Mesh = catwandmesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 40);
				itemmodel.Scale = new Vector3(0.25f, 0.25f, 0.25f);
				break;
			case Equip.Flashlight:
				itemmodel.Visible = true;
				itemmodel.Mesh = ResourceLoader.Load<ArrayMesh>("uid://dlal32383y2ib");
				itemmodel.RotationDegrees = new Vector3(85.7f,65.2f,-118.6f);
				// The spot light is shown on equipping the flashlight and hidden by the check
				// after this switch.
				light.Visible = true;
				audio.Play((int)AudioManager.Ids.ButtonPush);
				itemmodel.Scale = Vector3.One * 0.15f;
				break;

			case Equip.Rifle:
				itemmodel.Visible = true;
				itemmodel.Mesh = riflemesh;
				itemmodel.RotationDegrees = new Vector3(0, -90, 0);
				itemmodel.Scale = Vector3.One * 0.5f;
				break;

			// Tools with no case leave the item model exactly as the previous tool set it.
			default:
				break;


		}

		// Relies on callers setting lastability before the call, as the switch inputs do.
		if (lastability == Equip.Flashlight)
		{
			light.Visible = false;
		}
	}

	

	/// <summary>
	/// Hits only colliders within one unit that have a takeDamage method; anything else uses no
	/// cooldown.
	/// </summary>
	void HandleSword()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
			Grabber.TargetPosition = new Vector3(0, 0, -1f);
			Grabber.ForceRaycastUpdate();
			Node3D laste = (Node3D)Grabber.GetCollider();

			if (laste != null)
			{
				if (laste.HasMethod("takeDamage"))
				{
					// The cooldown (0.25 s) is shorter than the one-second swing, so damage
					// arrives a second after the press.
					cooldown = 0.25f;
					Tween thistween = GetTree().CreateTween();
					thistween.TweenProperty(itemmodel, "rotation",
					  new Vector3(itemmodel.Rotation.X + 10f,
					  itemmodel.Rotation.Y,
					  itemmodel.Rotation.Z), duration: 1f).SetTrans(Tween.TransitionType.Linear);

					if (!GameManager.offline)
					{
						KaiMultiplayer.SendAbilUsage();
						
					}

					// The target may be freed during the swing, so it is checked again before
					// damage is dealt.
					thistween.Finished += () =>
					{

						audio.Play((int)AudioManager.Ids.SwordSlash);
						if (GodotObject.IsInstanceValid(laste))
						{
							laste.CallDeferred("takeDamage", this, 1);
						}
					};
				}
			}
		}
	}

	void HandleCoaster()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
			// Places a node only when nothing lies within two units ahead, which keeps nodes out
			// of walls.
			Grabber.TargetPosition = new Vector3(0, 0, -2f);
			Grabber.ForceRaycastUpdate();
			if (!Grabber.IsColliding())
			{
                if (!GameManager.offline)
                {
                    KaiMultiplayer.SendAbilUsage();
                }

                CoasterNode coaster = coasternode.Instantiate<CoasterNode>();
				coaster.Position = itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 2f);
				Node currscene = GetTree().CurrentScene;
				// Each new node links back to the previous one, chaining placements into a track;
				// the first has no link.
				if (lastcoaster != Vector3.Zero)
				{
					coaster.previous = lastcoaster;
				}
				currscene.AddChild(coaster);
				audio.Play((int)AudioManager.Ids.Coaster);
				// Read after AddChild so the global position is valid inside the tree.
				lastcoaster = coaster.GlobalPosition;
			}
		}
	}
	void HandleFlight()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
			playa.Dash();
			audio.Play((int)AudioManager.Ids.Dash);
			// Five seconds must pass before the next dash.
			cooldown = 5f;
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }
        }

	}

	void HandlePickaxe()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{

			// The ray is shortened to 0.5 and updated at once, so the hit uses this length.
			Grabber.TargetPosition = new Vector3(0, 0, -0.5f);
			Grabber.ForceRaycastUpdate();
			Node3D col = (Node3D)Grabber.GetCollider();
			if (col != null)
			{
				if (col.IsInGroup("Mine"))
				{
					// Anything in the "Mine" group must be a Minerock, or this cast throws.
					Minerock rock = (Minerock)col;
					Tween thistween = GetTree().CreateTween();
					thistween.TweenProperty(itemmodel, "rotation",
					  new Vector3(itemmodel.Rotation.X + 10f,
					  itemmodel.Rotation.Y,
					  itemmodel.Rotation.Z), duration: 1f).SetTrans(Tween.TransitionType.Linear);
					rock.mine();
					cooldown = 1f;
                    if (!GameManager.offline)
                    {
                        KaiMultiplayer.SendAbilUsage();
                    }
                }
			}
		}
	}

	void HandleSpherewand()
	{
		// No cooldown is set, so one sphere spawns per press, two units ahead; the cube wand
		// behaves the same.
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))

		{
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }

            Hold hold = sphere.Instantiate<Hold>();
		hold.Position = itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 2f);
		GetTree().CurrentScene.AddChild(hold);
		audio.Play((int)AudioManager.Ids.ObjectCreate);
		}
	}

	void HandleCubewand()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }
            Hold cube = square.Instantiate<Hold>();
			cube.Position = itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 2f);
			GetTree().CurrentScene.AddChild(cube);
			audio.Play((int)AudioManager.Ids.ObjectCreate);
		}
	}

	void HandleCrossbow()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }

            //shooting the crossbow
            ThreeDDraw.drawLine(itemmodel.GlobalPosition, itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 25f), Colors.HotPink, 0.15f);
			audio.Play((int)AudioManager.Ids.PewPew);
			// TargetPosition is in the ray's local space, so the 25-unit world point is converted
			// before the forced cast.
			Grabber.TargetPosition = Grabber.ToLocal(itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 25f));
			Grabber.ForceRaycastUpdate();
			if (Grabber.IsColliding())
			{

				Node3D col = (Node3D)Grabber.GetCollider();
				// Hitting a player stops here: no particles, sound or damage.
				if (col is player)
				{
					return;
				}
				// The shared particle emitter is moved to two units above the hit body's origin.
				crossbowparts.GlobalPosition = new Vector3(col.GlobalPosition.X, col.GlobalPosition.Y + 2f, col.GlobalPosition.Z);
				crossbowparts.Emitting = true;
				audio.Play((int)AudioManager.Ids.meowBoom);
				if (col.HasMethod("crossbowShot"))
				{
					col.CallDeferred("crossbowShot");
				}
				if (col.IsInGroup("TakeDamageFromCrossbow"))
				{

					col.CallDeferred("takeDamage", this, 1);
				}

				// Each hit starts its own two-second timer that turns the emitter off.
				GetTree().CreateTimer(2).Timeout += stopParticles;
			}
		}
	}

	void HandleHeartwand()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))

		{
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }

            Hold heart = egg.Instantiate<Hold>();
			heart.Position = itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 2f);
			GetTree().CurrentScene.AddChild(heart);
			// One second of cooldown between hearts.
			cooldown = 1f;
			audio.Play((int)AudioManager.Ids.ObjectCreate);
		}
	}

    void HandleMarker()
    {
		// Uses IsActionPressed, so while interact is held it draws and reports usage every physics
		// tick, with no cooldown.
		if (GameManager.hascontrol && Input.IsActionPressed("interact"))
		{
			if (!GameManager.offline)
			{
				KaiMultiplayer.SendAbilUsage();
			}

			ThreeDDraw.drawCircle(itemmodel.GlobalPosition + (-spring_arm.GlobalTransform.Basis.Z * 2f), 6.5f, 0.5f);
		}
    }

    void stopParticles()
	{
		crossbowparts.Emitting = false;
	}

	void HandleRPG()
	{
		if (cooldown <= 0 && GameManager.hascontrol && Input.IsActionJustPressed("interact"))
		{
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }

            missile missile = catbomb.Instantiate<missile>();
			missile.Position = itemmodel.GlobalPosition;
			// The missile starts at the item model and takes the gimbal's basis, the same basis
			// the rifle gives its shells.
			missile.Basis = spring_arm.Basis;
			GetTree().CurrentScene.AddChild(missile);
			audio.Play((int)AudioManager.Ids.Launch);
			cooldown = 1f;
		}
	}

	void HandleFlashlight()
	{
		// meow toggles the light; since HandleGrabber runs afterward, the same press also throws
		// any held body.
		if (GameManager.hascontrol && Input.IsActionJustPressed("meow"))
		{

			audio.Play((int)AudioManager.Ids.ButtonPush);
            if (!GameManager.offline)
            {
                KaiMultiplayer.SendAbilUsage();
            }
            light.Visible = !light.Visible;
		}

		HandleGrabber();
    }

	

}
