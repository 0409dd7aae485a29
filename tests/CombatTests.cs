/*
 * Drives enemies, hazards, vehicles and traps through the scene tree one 1/60 s frame at a time,
 * calling their signal handlers by name with Call in place of physics overlaps and setting ray
 * colliders and overlap lists by hand. Every test begins with Boot.NewGame, so statics such as
 * player.hp, Flags.array and GameManager.lastscene start from known values and can be asserted
 * directly.
 */
using System.Linq;
using Godot;
using Xunit;

// Issue 11: J16 enemies and hazards, J20 vehicles, J29 horror and traps.
public class CombatTests
{
	/// <summary>
	/// A new game plus an empty Node3D made the current scene, which each test fills with the nodes
	/// it needs.
	/// </summary>
	static Node3D Start()
	{
		Boot.NewGame();
		return Boot.Scene<Node3D>();
	}

	[Fact]
	public void EnemyWandersChasesBitesAndDies()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var e = new Enemy { Position = new Vector3(10, 0, 0) };
		var anim = new AnimationPlayer { Name = "AnimationPlayer" };
		var ray = new RayCast3D();
		e.AddChild(anim);
		e.AddChild(ray);
		// The ray is handed over through Set, as an export from the enemy's scene would be.
		e.Set("ray", ray);
		scene.AddChild(e);
		int died = 0;
		e.Died += () => died++;
		var nav = e.GetNode<NavigationAgent3D>("NavigationAgent3D");

		// Wandering: after 3 s a target within nradius 5 of the spawn, walked to at wanderspeed.
		// One drawn where it stands is reached at once; the agent says so and the next comes 3 s later.
		Boot.Step(185);
		// 185 frames, here and on each retry, is just past 3 s at 60 frames per second.
		while (nav.TargetPosition == e.GlobalPosition) { e.Call("_on_navigation_finished"); Boot.Step(185); }
		// Both axes are checked against the radius of 5 around the spawn at (10, 0, 0).
		Assert.True(Mathf.Abs(nav.TargetPosition.X - 10) <= 5 && Mathf.Abs(nav.TargetPosition.Z) <= 5);
		Assert.Equal(0.5f, nav.Velocity.Length(), 2);

		// The player steps into the aggro area: the chase runs at full speed toward the player.
		e.Call("_on_aggro_area_body_entered", p);
		// After 40 frames the target is the player's position and the speed is 3, six times the
		// 0.5 wander speed asserted above.
		Boot.Step(40);
		Assert.Equal(p.GlobalPosition, nav.TargetPosition);
		Assert.Equal(3f, nav.Velocity.Length(), 2);

		// In reach: the Jump clip plays and its end bites whatever the ray hits.
		int hp = player.hp;
		// Pointing the ray at the player by hand stands for being in reach: one frame starts Jump,
		// the next ends it with the bite costing 1 hp.
		ray.Collider = p;
		Boot.Step();
		Assert.Equal("Jump", anim.CurrentAnimation);
		Boot.Step();
		ray.Collider = null;
		Assert.Equal(hp - 1, player.hp);

		// Hit to death: Died once, Dying_000 plays, and its end frees the enemy.
		e.takeDamage(p, 1);
		e.takeDamage(p, 1);
		e.takeDamage(p, 1);
		Assert.Equal(1, died);
		Assert.Equal("Dying_000", anim.CurrentAnimation);
		// Two frames let Dying_000 finish and the queued free take place.
		Boot.Step(2);
		Assert.False(GodotObject.IsInstanceValid(e));
		// One with no animation player runs and takes its death without an error.
		var still = new Enemy { animated = false };
		scene.AddChild(still);
		Boot.Step();
		still.takeDamage(p, 2);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void RobotDiesWithItsSoundHeard()
	{
		var scene = Start();
		var r = new robotenemy();
		scene.AddChild(r);
		var death = r.GetNode<AudioStreamPlayer3D>("Death");
		bool heard = false;
		death.Finished += () => heard = true;
		r.takeDamage(scene, 2);
		// Freed only once the death sound has played out.
		Assert.True(death.Playing && !r.IsQueuedForDeletion());
		// A played sound finishes on the next frame in this tree, so two frames cover the sound
		// ending and the free after it.
		Boot.Step(2);
		Assert.True(heard);
		Assert.False(GodotObject.IsInstanceValid(r));
	}

	[Fact]
	public void TrashSpinnerSpraysMissilesThatKnockThePlayer()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var spinner = new TrashSpinner();
		scene.AddChild(spinner);
		// Seven frames are enough for the spinner to have added at least one missile to the scene;
		// First takes the earliest.
		Boot.Step(7);
		var shot = scene.GetChildren().OfType<missile>().First();
		// Putting the player in the overlap list and on the detector's collider stands in for a
		// physics hit.
		shot.OverlappingBodies.Add(p);
		shot.detector.Collider = p;
		Boot.Step();
		Assert.NotEqual(Vector3.Zero, p.knock);
		// 1800 frames, 30 s, after which the spinner must have freed itself.
		Boot.Step(30 * 60);
		Assert.False(GodotObject.IsInstanceValid(spinner));
	}

	/// <summary>
	/// Builds a vehicle with a Seat child and sets through Set the exports its scene would give:
	/// the model path RootNode, the seat, and applyGravity, false for the Airship and RocketVehicle
	/// tests.
	/// </summary>
	static T Vehicle<T>(Node scene, bool gravity = true) where T : Vehicle, new()
	{
		var v = new T();
		var seat = new Node3D { Name = "Seat" };
		v.AddChild(seat);
		v.GetNode<AnimationPlayer>("RootNode/AnimationPlayer");
		v.Set("modelpath", "RootNode");
		v.Set("seat", seat);
		v.Set("applyGravity", gravity);
		scene.AddChild(v);
		return v;
	}

	[Fact]
	public void VehicleMountsDrivesFliesAndDismounts()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var v = Vehicle<Airship>(scene, false);
		// Sword is equipped first so the dismount can be shown to bring it back after the Vehicle
		// slot.
		p.Equip.activeability = Ability.Equip.Sword;
		Boot.Step();
		// Calling the area's handler stands in for the player walking into it.
		v.Call("_on_body_entered", p);
		Assert.True(v.mounted && p.mounted);
		Assert.Equal(Ability.Equip.Vehicle, p.Equip.activeability);

		Input.ActionPress("move_forward");
		Input.ActionPress("up");
		Boot.Step(60);
		Assert.True(v.Position.Z < -0.5f, "forward drives along -Z");
		Assert.True(v.Position.Y > 0.5f, "up climbs");
		Input.ActionRelease("up");
		Input.ActionPress("down");
		float y = v.Position.Y;
		Boot.Step(60);
		Assert.True(v.Position.Y < y, "down sinks");
		Input.ActionRelease("down");
		Input.ActionRelease("move_forward");

		// Jump dismounts, and the player leaves with an upward velocity of 12.5, checked to one
		// decimal.
		Boot.Press("jump");
		Assert.False(v.mounted || p.mounted);
		Assert.Equal(Ability.Equip.Sword, p.Equip.activeability);
		Assert.Equal(12.5f, p.Velocity.Y, 1);
		// No remount during the 250-tick cooldown.
		Boot.Step();
		v.Call("_on_body_entered", p);
		Assert.False(v.mounted);
		// With the Step before it, 251 frames have passed since the dismount, one past the
		// 250-tick cooldown.
		Boot.Step(250);
		v.Call("_on_body_entered", p);
		Assert.True(v.mounted);
	}

	/// <summary>
	/// Presses meow through ParseInputEvent instead of Boot.Press and releases it after one frame.
	/// </summary>
	static void Meow()
	{
		Input.ParseInputEvent(new InputEventAction { Action = "meow", Pressed = true });
		Input.ParseInputEvent(new InputEventMouseMotion()); // one press, however many events share its frame
		Boot.Step();
		Input.ParseInputEvent(new InputEventAction { Action = "meow", Pressed = false });
	}

	[Fact]
	public void CarMountsDrivesSteersAndDismounts()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var car = new CarVehicle();
		scene.AddChild(car);
		Boot.Step();
		car.Call("_on_body_entered", p);
		Assert.True(car.mounted && p.mounted);
		Input.ActionPress("move_forward");
		Input.ActionPress("move_left");
		Boot.Step(30);
		// Held forward gives exactly 40, and half a second of move_left has turned the wheels past
		// 0.3, positive for left.
		Assert.Equal(40, car.EngineForce);
		Assert.True(car.Steering > 0.3f);
		Input.ActionRelease("move_forward");
		Input.ActionRelease("move_left");
		Input.ActionPress("move_back");
		Boot.Step();
		// A single frame of move_back already makes the force negative.
		Assert.True(car.EngineForce < 0);
		Input.ActionRelease("move_back");
		Boot.Press("jump");
		Assert.False(car.mounted || p.mounted);
		// Dismounting also sets EngineForce back to 0.
		Assert.Equal(0, car.EngineForce);
	}

	[Fact]
	public void RocketVehicleAndTankFireMissiles()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var rocket = Vehicle<RocketVehicle>(scene, false);
		Boot.Step();
		rocket.Call("_on_body_entered", p);
		Meow();
		Assert.Single(scene.GetChildren().OfType<missile>());
		rocket.unMount();
		// After unMount the same input fires nothing, so the count stays at one.
		Meow();
		Assert.Single(scene.GetChildren().OfType<missile>());

		var tank = Vehicle<RocketTank>(scene);
		Boot.Step();
		tank.Call("_on_body_entered", p);
		Boot.Press("meow");
		var shots = scene.GetChildren().OfType<MCMissile>().ToList();
		Assert.Single(shots);
		Assert.False(shots[0].redteam);
		// The 3 s cooldown holds the next shot.
		Boot.Press("meow");
		Assert.Single(scene.GetChildren().OfType<MCMissile>());
		// 181 frames is just past the 3 s cooldown at 60 per second.
		Boot.Step(181);
		Boot.Press("meow");
		Assert.Equal(2, scene.GetChildren().OfType<MCMissile>().Count());
		// A missile hurts the player in its blast.
		shots[0].OverlappingBodies.Add(p);
		shots[0].detector.Collider = p;
		Boot.Step();
		// NewGame set hp to 6, so 5 means the blast cost one point.
		Assert.Equal(5, player.hp);
	}

	[Fact]
	public void MechDropOffTakesTheMech()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var mech = Vehicle<MechVehicle>(scene);
		mech.AddToGroup("Mech");
		var site = new MechPickupSite();
		scene.AddChild(site);
		// Fighterjet is the carrier whose Z position is checked at the end.
		var ufo = site.GetNode<Node3D>("Fighterjet");
		// Counts finishes of sound 26, expected once for the single carry-off.
		var took = Boot.Heard(26);
		Boot.Step();
		mech.Call("_on_body_entered", p);
		site.Call("_on_body_entered", mech);
		Boot.Step(60);
		site.Call("_on_body_entered", mech); // back in during the carry-off: no second one
		// 365 frames, just over 6 s, which with the 60 before makes about 7 s since the drop-off.
		Boot.Step(6 * 60 + 5);
		Assert.Equal(245f, ufo.Position.Z, 1);
		Assert.True(site.GetNode<Node3D>("Beam").Visible);
		Assert.False(GodotObject.IsInstanceValid(mech));
		Assert.False(p.mounted);
		Assert.Equal(1, took());
	}

	[Fact]
	public void RaceCarResetsToTheStart()
	{
		var scene = Start();
		var reset = new carreset();
		var racecar = Vehicle<CatVehicle>(scene);
		racecar.AddToGroup("RaceCar");
		racecar.Velocity = new Vector3(5, 0, 0);
		scene.AddChild(reset);
		// One call, with no frame stepped, puts the RaceCar back at (361.74, 27, 0) and zeroes its
		// velocity of 5 on X.
		reset.Call("_on_body_entered", racecar);
		Assert.Equal(new Vector3(361.74f, 27f, 0), racecar.GlobalPosition);
		Assert.Equal(Vector3.Zero, racecar.Velocity);
	}

	[Fact]
	public void BeastSendsThePlayerToAFakeLevel()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var beast = new Beast { Position = new Vector3(0, 0, 30) };
		scene.AddChild(beast);
		Boot.Step();
		Assert.True(beast.Position.Z < 30, "the beast chases");
		// The handler is called up to 64 times, stopping as soon as Trapped is set, since no
		// single call is asserted to trap.
		for (int i = 0; i < 64 && !Flags.array[(int)Flags.Saves.Trapped]; i++)
			beast.Call("_on_body_entered", p);
		Assert.True(Flags.array[(int)Flags.Saves.Trapped]);
		Assert.Contains(GameManager.lastscene, GameManager.FakeLvls);
		string trap = GameManager.lastscene;
		// 200 frames give the tree time to be asked for the trap level.
		Boot.Step(200);
		Assert.Empty(Boot.Tree.Errors);
		Assert.Equal(trap, Boot.Tree.RequestedScenePath);
		// The save holds the trap, so the menu resumes there.
		Flags.ResetData();
		Flags.loadData(Flags.saveSlot);
		Assert.True(Flags.array[(int)Flags.Saves.Trapped]);
		Assert.Equal(trap, GameManager.lastscene);
	}

	[Fact]
	public void EscapeEmerodFreesAndLeaves()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		Flags.array[(int)Flags.Saves.Trapped] = true;
		var gem = new EscapeEmerod();
		// Through the exports: the scene to escape to and the Flags index set on escape.
		gem.Set("EscapeTo", "res://Scenes/Home.tscn");
		gem.Set("warpsave", (int)Flags.Saves.WonTheRace);
		scene.AddChild(gem);
		gem.Call("_on_body_entered", p);
		Assert.False(Flags.array[(int)Flags.Saves.Trapped]);
		Assert.True(Flags.array[(int)Flags.Saves.WonTheRace]);
		Assert.False(scene.GetNode<CanvasLayer>("%UserInterface").Visible);
		Boot.Step(200);
		Assert.Equal("res://Scenes/Home.tscn", Boot.Tree.RequestedScenePath);
	}

	[Fact]
	public void SwampMonsterHuntsBySoundAndCatchesOnce()
	{
		Start();
		var swamp = new Swamp();
		var p = Boot.Player(swamp);
		var monster = new CuCatMonster();
		monster.Set("Animatior", new AnimationPlayer());
		swamp.AddChild(monster);
		// The player is added before the swamp enters the tree, and the Flashlight assert runs
		// right after the swamp enters.
		Boot.Enter(swamp);
		Assert.Equal(Ability.Equip.Flashlight, p.Equip.activeability);
		int caught = 0;
		monster.CaughtPlayer += () => caught++;
		monster.CaughtPlayer += swamp.Jumpscare;

		// A sound alert at (4, 0, 7) through the AudioManager makes that point the monster's
		// navigation target.
		Boot.Audio.AudioAlertHeard(new Vector3(4, 0, 7));
		Assert.Equal(new Vector3(4, 0, 7), monster.GetNode<NavigationAgent3D>("NavigationAgent3D").TargetPosition);

		monster.Call("_on_attack_area_body_entered", p);
		// A second touch must not catch again: caught stays at 1.
		monster.Call("_on_attack_area_body_entered", p);
		Assert.Equal(1, caught);
		Assert.False(GameManager.hascontrol);
		Assert.True(Flags.array[(int)Flags.Saves.Trapped]);
		Assert.Equal("uid://cf2161kl43edt", GameManager.lastscene);
		// After 200 frames the tree has been asked for that same uid scene.
		Boot.Step(200);
		Assert.Equal("uid://cf2161kl43edt", Boot.Tree.RequestedScenePath);
	}

	[Fact]
	public void GigglerSlowsCarriesOnceAndLetsGo()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var g = new Giggler { Position = new Vector3(0, 0, 1) };
		scene.AddChild(g);
		g.Call("_on_body_entered", p);
		// 120 frames of move_right while the giggler is entered keep the speed under 5.6.
		Boot.Press("move_right", 120);
		Assert.True(p.Velocity.X < 5.6f, "an entered giggler slows the player");
		g.Call("_on_body_exited", p);
		// Three enters after the exit start only one carry, as the single timer below shows.
		g.Call("_on_body_entered", p);
		g.Call("_on_body_entered", p);
		g.Call("_on_body_entered", p);
		Boot.Step(60);
		Assert.Equal(g.Position, p.Position);
		// One 10 s timer: the carry ends then, and the player is let go.
		Boot.Step(9 * 60 + 5);
		var away = g.TargetVector;
		Boot.Step(60);
		Assert.NotEqual(g.Position, p.Position);
		// TargetVector unchanged over the next second shows no new carry started.
		Assert.Equal(away, g.TargetVector);
		g.crossbowShot();
		// A crossbow hit after the release leaves speedsubtract at 0, so no slowdown remains.
		Assert.Equal(0, p.speedsubtract);
	}

	[Fact]
	public void StalkerAppearsBehindThePlayer()
	{
		var scene = Start();
		var p = Boot.Player(scene);
		var stalker = new Creepyfollower();
		scene.AddChild(stalker);
		// Counts finishes of sound 105, the step heard as the copy appears.
		var step = Boot.Heard(105);
		Boot.Step(2);
		// The visible mesh copies, leaving out the child named MeshInstance3D.
		var copies = stalker.GetChildren().OfType<MeshInstance3D>().Where(m => m.Visible && m.Name != "MeshInstance3D").ToList();
		Assert.Single(copies);
		// The single copy stands 4 units from the player, to two decimals.
		Assert.Equal(4f, copies[0].GlobalPosition.DistanceTo(p.GlobalPosition), 2);
		Assert.Equal(1, step());
		// After 16 s more than two children exist; 150 s later the stalker is gone.
		Boot.Step(16 * 60);
		Assert.True(stalker.GetChildCount() > 2);
		Boot.Step(150 * 60);
		Assert.False(GodotObject.IsInstanceValid(stalker));
	}
}
