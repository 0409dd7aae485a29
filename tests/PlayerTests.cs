/*
 * Tests the player cat, its tool wheel and weapons, and the props, spawners and float areas of a
 * level, using Boot's new-game, press, step and sound helpers. Each test begins with Cat, which
 * stores the new level in the static field that Add parents nodes under, so Add must only run
 * after Cat in the same test. Ray exposes the cat's Grabber raycast, and tests set its Collider by
 * hand to stand for whatever the cat faces. Listen pairs a heard counter with a sound's Playing
 * state. The assertions read positions, velocities, save flags, hp and Boot.Tree.Errors.
 */
using Godot;
using System.Linq;
using Xunit;

// J9 third-person player, J10 tools, J11 props and spawners (issue 9).
public class PlayerTests
{
	/// <summary>
	/// Written by Cat and read by Add; because it is static, an Add before Cat in a test would
	/// parent nodes to the previous test's level.
	/// </summary>
	static Node3D level;

	// A new game in a level holding the cat.
	static player Cat()
	{
		Boot.NewGame();
		level = Boot.Scene<Node3D>();
		return Boot.Player(level);
	}

	// Whether sound id has played since the call (a played sound finishes on the next frame).
	static System.Func<bool> Listen(int id)
	{
		// The counter starts before the caller acts, so only plays after this call count; Playing
		// also covers a sound still running that the counter has not yet seen.
		var heard = Boot.Heard(id);
		return () => heard() > 0 || Boot.Sound(id).Playing;
	}
	/// <summary>
	/// Tools and meow act on whatever Collider is assigned here, so no bodies need to be lined up
	/// in front of the cat.
	/// </summary>
	static RayCast3D Ray(player p) => p.GetNode<RayCast3D>("RootNode/Grabber");
	static T Add<T>(T node) where T : Node { level.AddChild(node); return node; }

	[Fact]
	public void CatWalksWithTheCameraJumpsAndMeowsAtWhatItFaces()
	{
		var p = Cat();
		var gimbal = p.GetNode<CameraMovement>("%Gimbal");
		// Forward input must move the cat along -Z with X unchanged, and the camera gimbal must
		// follow it.
		Boot.Press("move_forward", 30);
		Assert.True(p.Position.Z < -0.5f && Mathf.Abs(p.Position.X) < 0.01f);
		Assert.True(gimbal.Position.Z < -0.1f);
		Assert.Equal("A_walk", p.GetNode<AnimationPlayer>("RootNode/AnimationPlayer").CurrentAnimation);
		// A quarter turn about Y maps forward (0,0,-1) to (-1,0,0), so the same input now lowers
		// X, which shows that movement follows the camera.
		gimbal.Rotation = new Vector3(0, Mathf.Pi / 2, 0);
		var x = p.Position.X;
		Boot.Press("move_forward", 30);
		Assert.True(p.Position.X < x - 0.5f);

		Boot.Press("jump");
		Assert.True(p.Velocity.Y > 5 && Boot.Sound(2).Playing);

		var grave = Add(new HeadstoneWarpTrigger());
		Ray(p).Collider = grave;
		Boot.Press("meow");
		// Range(168, 6) covers sounds 168 to 173, and any one of them playing passes.
		Assert.Contains(Enumerable.Range(168, 6), i => Boot.Sound(i).Playing);
		// The graveyard flag is checked one step after the meow, not on the press itself.
		Boot.Step();
		Assert.True(Flags.array[(int)Flags.Saves.VisitedKittenGraveyard]);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void DamageCountsHpDownToDeathThenTheMenuLoads()
	{
		var p = Cat();
		// The picture death shows goes to the level's GameUI mood rect, which its scene holds.
		Boot.Hud(level);
		var foe = Add(new Node3D());
		var hurt = Listen(103);
		var lost = Listen(13);
		// Five deferred hits run on the next step and leave 1 hp from 6; the two after that must
		// read 0, not -1.
		for (int i = 0; i < 5; i++) p.CallDeferred("takeDamage", foe, 1);
		Boot.Step();
		Assert.Equal(1, player.hp);
		Assert.True(hurt());
		p.CallDeferred("takeDamage", foe, 1);
		p.CallDeferred("takeDamage", foe, 1);
		Boot.Step();
		Assert.Equal(0, player.hp);
		Assert.True(lost());
		var at = p.Position;
		// Once the cat is dead, a second of forward input must leave it where it stood.
		Boot.Press("move_forward", 60);
		Assert.Equal(at, p.Position);
		// After 200 frames hp is back at 6 and the menu scene has been requested.
		Boot.Step(200);
		Assert.Equal(6, player.hp);
		Assert.Equal("uid://et0uuyltq600", Boot.Tree.RequestedScenePath);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void DeadZonePutsOnlyThePlayerBackAtTheSpawn()
	{
		var p = Cat();
		Add(new Marker3D { Name = "SpawnPosition", Position = new Vector3(1, 2, 3) });
		var zone = Add(new DeadZone());
		// The signal is wired by hand so that EmitSignal reaches the handler.
		zone.Connect("body_entered", new Callable(zone, "_on_body_entered"));
		var box = Add(new RigidBody3D { Position = new Vector3(0, -50, 0) });
		p.Position = new Vector3(0, -50, 0);
		// A rigid body entering the zone leaves the player alone; only the player's own entry
		// moves it to SpawnPosition.
		zone.EmitSignal("body_entered", box);
		Assert.Equal(new Vector3(0, -50, 0), p.Position);
		zone.EmitSignal("body_entered", p);
		Assert.Equal(new Vector3(1, 2, 3), p.GlobalPosition);
	}

	[Fact]
	public void ToolWheelWalksTheUnlockedListBothWaysAndWraps()
	{
		var p = Cat();
		int changed = 0;
		p.Equip.AbilityChanged += () => changed++;
		// Trace: Pickup goes up to Heartwand, down twice through Pickup to Rifle, then up back to
		// Pickup; four presses must raise AbilityChanged four times.
		Boot.Press("switchup");
		Assert.Equal(Ability.Equip.Heartwand, p.Equip.activeability);
		Boot.Press("switchdown");
		Boot.Press("switchdown");
		Assert.Equal(Ability.Equip.Rifle, p.Equip.activeability);
		Boot.Press("switchup");
		Assert.Equal(Ability.Equip.Pickup, p.Equip.activeability);
		Assert.Equal(4, changed);
	}

	[Fact]
	public void GrabbedBodyFollowsTheHoldPointAndMeowThrowsIt()
	{
		var p = Cat();
		var box = Add(new Hold { Position = new Vector3(0, 0, -1) });
		box.AddToGroup("Pickup");
		// A Hold of mass 9 must keep zero velocity when interact is pressed at it.
		var heavy = Add(new Hold { Mass = 9 });
		heavy.AddToGroup("Pickup");
		Ray(p).Collider = heavy;
		Boot.Press("interact", 2);
		Assert.Equal(Vector3.Zero, heavy.LinearVelocity);

		Ray(p).Collider = box;
		Boot.Press("interact");
		// With the box at the origin, two steps must pull it at (0,0,-20); meow then throws it at
		// -8.5 on Z.
		box.Position = new Vector3(0, 0, 0);
		Boot.Step(2);
		Assert.Equal(new Vector3(0, 0, -20), box.LinearVelocity);
		Boot.Press("meow");
		Assert.Equal(new Vector3(0, 0, -8.5f), box.LinearVelocity);
		box.LinearVelocity = Vector3.Zero;
		// Once the box's velocity is zeroed, a step must leave it at rest, so it is no longer held
		// after the throw.
		Boot.Step();
		Assert.Equal(Vector3.Zero, box.LinearVelocity);

		// Dropping with interact and meowing in the same frame leaves nothing to throw.
		Boot.Press("interact");
		// Interact and meow pressed in the same frame must raise no errors.
		Input.ActionPress("interact");
		Input.ActionPress("meow");
		Boot.Step();
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void WeaponsHurtShootAndExplode()
	{
		var p = Cat();
		var foe = Add(new CSEnemy());
		Ray(p).Collider = foe;
		p.Equip.activeability = Ability.Equip.Sword;
		// Seventy frames of sword interact leave the CSEnemy at 2 hp.
		Boot.Press("interact", 70);
		Assert.Equal(2, foe.hp);

		var parts = new GpuParticles3D { Emitting = false };
		p.Equip.Set("crossbowparts", parts);
		var pop = Add(new balloon());
		Ray(p).Collider = pop;
		p.Equip.activeability = Ability.Equip.Crossbow;
		Boot.Press("interact", 2);
		Assert.False(GodotObject.IsInstanceValid(pop));
		Assert.True(parts.Emitting);

		var crate = Add(new RigidBody3D { Position = new Vector3(0, 0, -3) });
		p.Equip.activeability = Ability.Equip.RPG;
		Boot.Press("interact");
		var bomb = level.GetChildren().OfType<missile>().Single();
		// The overlap list and detector are filled by hand; one step later the crate moves along
		// -Z and ExplodeSFX plays.
		bomb.OverlappingBodies.Add(crate);
		bomb.detector.Collider = crate;
		Boot.Step();
		Assert.True(crate.LinearVelocity.Z < 0 && bomb.GetNode<AudioStreamPlayer3D>("ExplodeSFX").Playing);
		Boot.Step(251);
		Assert.False(GodotObject.IsInstanceValid(bomb));

		p.Equip.activeability = Ability.Equip.Rifle;
		Boot.Press("interact");
		var shell = level.GetChildren().OfType<ExplosiveShell>().Single();
		var blast = shell.GetNode<GpuParticles3D>("Explode");
		// The blast is reset and its finished signal wired by hand, so the later assertion shows
		// the shell starting the blast itself after 181 steps.
		blast.Emitting = false;
		blast.Connect("finished", new Callable(shell, "_on_explode_finished"));
		Boot.Step();
		Assert.Equal(new Vector3(0, 0, -7.5f), shell.LinearVelocity);
		Boot.Step(181);
		Assert.True(blast.Emitting);
		// With the player inside the blast area when finished fires, the player's knock must
		// become nonzero.
		shell.GetNode<Area3D>("Area3D").OverlappingBodies.Add(p);
		blast.EmitSignal("finished");
		Assert.NotEqual(Vector3.Zero, p.knock);
		Boot.Step();
		Assert.False(GodotObject.IsInstanceValid(shell));
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void FlightPickaxeCoasterAndFlashlightDoTheirJobs()
	{
		var p = Cat();
		p.Equip.activeability = Ability.Equip.Flight;
		Input.ActionPress("interact");
		Boot.Step();
		// One held step of flight sets velocity to (0,0,-15) and cooldown above 4.
		Assert.Equal(new Vector3(0, 0, -15), p.Velocity);
		Assert.True(Boot.Sound(149).Playing && p.Equip.cooldown > 4);
		Input.ActionRelease("interact");

		// The cooldown that flight left above 4 is set back to zero before the pickaxe is used.
		p.Equip.cooldown = 0;
		p.Equip.activeability = Ability.Equip.Pickaxe;
		var rock = Add(new Minerock());
		rock.AddToGroup("Mine");
		Ray(p).Collider = rock;
		// Four presses of 61 frames each must free the rock.
		for (int i = 0; i < 4; i++) Boot.Press("interact", 61);
		Assert.False(GodotObject.IsInstanceValid(rock));

		// With no collider, each coaster press places a node; placing at 0 and at 5 gives two
		// nodes, and the second's previous must equal the first's position.
		Ray(p).Collider = null;
		p.Equip.activeability = Ability.Equip.Coaster;
		Boot.Press("interact");
		p.Position = new Vector3(5, 0, 0);
		Boot.Press("interact");
		var track = level.GetChildren().OfType<CoasterNode>().ToArray();
		Assert.Equal(2, track.Length);
		Assert.Equal(track[0].GlobalPosition, track[1].previous);
		Assert.True(track[1].GetNode<VerletRope4.VerletRope>("VerletRope").Visible);
		var rider = Add(new RigidBody3D { Position = new Vector3(9, 9, 9) });
		track[1].Connect("body_entered", new Callable(track[1], "_on_body_entered"));
		track[1].EmitSignal("body_entered", rider);
		// A body entering the second node must end at that node's previous after 125 steps.
		Boot.Step(125);
		Assert.Equal(track[1].previous, rider.GlobalPosition);

		p.Equip.activeability = Ability.Equip.Flashlight;
		var light = p.GetNode<SpotLight3D>("RootNode/SpotLight3D");
		bool was = light.Visible;
		// Meow with the flashlight toggles the light's visibility and plays sound 115 at a
		// positive pitch.
		Boot.Press("meow");
		Assert.NotEqual(was, light.Visible);
		Assert.True(Boot.Sound(115).Playing && Boot.Sound(115).PitchScale > 0);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void AbilityPickupUnlocksItsToolOnce()
	{
		var p = Cat();
		AbilityPickup Pickup()
		{
			var a = new AbilityPickup();
			a.Set("whichability", (int)Ability.Equip.Sword);
			a.Connect("body_entered", new Callable(a, "_on_body_entered"));
			return Add(a);
		}
		var first = Pickup();
		first.EmitSignal("body_entered", p);
		Boot.Step();
		Assert.False(GodotObject.IsInstanceValid(first));
		// A second pickup of the same tool is freed on a step with no contact, and Sword appears
		// only once in unlocked.
		var again = Pickup();
		Boot.Step();
		Assert.False(GodotObject.IsInstanceValid(again));
		Assert.Single(Ability.unlocked, Ability.Equip.Sword);
	}

	[Fact]
	public void PropTakesItsCatalogueEntryAndHeldVelocityAndPaintingsAPicture()
	{
		Cat();
		// The prop type selects mass, mesh, shape, physics material and sound: a basketball gets
		// 0.25 mass and a stone sound, a chair a wood sound and no physics material.
		var ball = Add(new Prop { type = ItemManager.Types.Basketball });
		var chair = Add(new Prop { type = ItemManager.Types.Chair });
		Assert.Equal(0.25f, ball.Mass);
		Assert.True(ball.CanBePicked);
		Assert.Equal("uid://c652limdcvnmu", ball.GetNode<MeshInstance3D>("MeshInstance3D").Mesh.ResourcePath);
		Assert.NotNull(ball.GetNode<CollisionShape3D>("CollisionShape3D").Shape);
		Assert.NotNull(ball.PhysicsMaterialOverride);
		Assert.Null(chair.PhysicsMaterialOverride);
		Assert.EndsWith("stone.ogg", ball.GetChildren().OfType<AudioStreamPlayer3D>().Single().Stream.ResourcePath);
		Assert.EndsWith("wood.ogg", chair.GetChildren().OfType<AudioStreamPlayer3D>().Single().Stream.ResourcePath);

		// UpdateV of 0.5 gives velocity 10 on the next step; UpdateTV's 3 holds for one step, and
		// then velocity returns to 10.
		ball.Call("UpdateV", new Vector3(0.5f, 0, 0));
		Boot.Step();
		Assert.True(ball.IsBeingHeld());
		Assert.Equal(new Vector3(10, 0, 0), ball.LinearVelocity);
		ball.Call("UpdateTV", new Vector3(0, 3, 0));
		Boot.Step();
		Assert.Equal(new Vector3(0, 3, 0), ball.LinearVelocity);
		Boot.Step();
		Assert.Equal(new Vector3(10, 0, 0), ball.LinearVelocity);

		var shared = new StandardMaterial3D();
		var canvas = new MeshInstance3D { MaterialOverride = shared };
		var art = new Painting();
		art.AddChild(canvas);
		art.Set("canvas", canvas);
		Add(art);
		// The painting must swap the shared material for another one before it sets its texture.
		Assert.NotSame(shared, canvas.MaterialOverride);
		Assert.StartsWith("uid://", ((StandardMaterial3D)canvas.MaterialOverride).AlbedoTexture.ResourcePath);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void SpawnersSpawnAndFloatAreasLift()
	{
		var p = Cat();
		var spawner = Add(new Spawner { Position = new Vector3(10, 0, 0) });
		var feet = new Area3D();
		feet.AddToGroup("Player");
		// An Area3D in the Player group entering the spawner must produce seven bodies, each
		// within 3.01 of it.
		spawner.Call("_on_area_entered", feet);
		Assert.Equal(7, spawner.GetChildren().OfType<RigidBody3D>().Count());
		Assert.All(spawner.GetChildren().OfType<RigidBody3D>(), b => Assert.InRange(b.GlobalPosition.DistanceTo(spawner.GlobalPosition), 0, 3.01f));

		var simple = new SimpleSpawner();
		simple.Set("Node2Spawn", "res://Scenes/objects/confettiball.tscn");
		simple.Set("SpawnAmount", 4);
		simple.Set("radius", 12);
		// Settings made before Add take effect once the node enters the tree, giving four confetti
		// bodies.
		Add(simple);
		Assert.Equal(4, simple.GetChildren().OfType<RigidBody3D>().Count());

		var area = Add(new FloatArea());
		var box = Add(new RigidBody3D { Mass = 2 });
		// The player is marked off the floor before entering the area; after 16 steps both it and
		// the box must rise.
		p.OnFloor = false;
		area.Call("_on_body_entered", p);
		area.Call("_on_body_entered", box);
		Boot.Step(16);
		Assert.True(box.LinearVelocity.Y > 2.5f);
		Assert.True(p.Velocity.Y > 0);
		Boot.Tree.Paused = true; // no lift piles up while paused
		box.LinearVelocity = Vector3.Zero;
		Boot.Step(60);
		Boot.Tree.Paused = false;
		Assert.Equal(Vector3.Zero, box.LinearVelocity);
		// Once the box has left the area, 16 steps must add no lift.
		area.Call("_on_body_exited", box);
		box.LinearVelocity = Vector3.Zero;
		Boot.Step(16);
		Assert.Equal(Vector3.Zero, box.LinearVelocity);

		var drift = Add(new floater());
		Boot.Step();
		// A floater's constant force must have zero Y and X within 0.05, and must not be zero.
		Assert.True(drift.ConstantForce.Y == 0 && Mathf.Abs(drift.ConstantForce.X) <= 0.05f && drift.ConstantForce != Vector3.Zero);
		Assert.Empty(Boot.Tree.Errors);
	}
}
