using System.Linq;
using Godot;
using Xunit;

// Issue 12: J22 capture the flag, J23 military camp battle, J24 cyberspace shooter, J27 chess world race.
public class MinigameTests
{
	// A new game and a scene root of type T, entered with Boot.Enter once its nodes are in.
	static T Scene<T>(string name) where T : Node, new()
	{
		Boot.NewGame();
		return new T { Name = name };
	}

	// The CTF world: the manager with the AI goal, the AI, the flag and the home goal, as its scene holds them.
	static (CtfManager, CTFAI, CTFGoal, CTFGoal, player) Ctf()
	{
		var ctf = Scene<Node3D>("ctf");
		var p = Boot.Player(ctf);
		var m = new CtfManager { Name = "CtfManager" };
		var ai = new CTFAI { Name = "CTFAI" };
		ai.AddToGroup("CtfAI");
		var aigoal = new CTFGoal { Name = "AiGoal", Position = new Vector3(0, 0, -50) };
		aigoal.Set("AiGoal", true);
		var home = new CTFGoal { Name = "HomeGoal", Position = new Vector3(0, 0, 50) };
		var flag = new FlagPickup { Name = "FlagPickup", Position = new Vector3(3, 0, 0) };
		foreach (var n in new Node[] { ai, aigoal, home, flag }) m.AddChild(n);
		ctf.AddChild(m);
		flag.Connect(FlagPickup.SignalName.PlayerPickedUp, new Callable(m, "_on_player_picked_up"));
		flag.Connect(FlagPickup.SignalName.AiPickedUp, new Callable(m, "_on_ai_picked_up"));
		ctf.GetNode<Emerod>("Shards/Emerod").Visible = false;
		ctf.GetNode<RoomEnterDoor>("RoomEnterDoor").Visible = false;
		Boot.Enter(ctf);
		m.Call("_on_area_3d_body_entered", p);
		return (m, ai, aigoal, home, p);
	}

	static FlagPickup Flag(CtfManager m) => m.GetChildren().OfType<FlagPickup>().Last(f => !f.IsQueuedForDeletion());

	static void Take(FlagPickup f, Node3D who)
	{
		f.Call("_on_body_entered", who);
		Boot.Step();
	}

	[Fact]
	public void CtfPickUpScoreAndFirstToFiveWins()
	{
		var (m, ai, aigoal, home, p) = Ctf();
		var label = m.GetNode<Label3D>("Score/ScoreLabel");
		var win = Boot.Heard(23);
		var nav = ai.GetNode<NavigationAgent3D>("NavigationAgent3D");

		Boot.Step();
		Assert.Equal(Flag(m).Position, nav.TargetPosition);
		Take(Flag(m), p);
		Assert.Equal(Ability.Equip.Flag, p.Equip.activeability);
		Boot.Step();
		Assert.Equal(p.Position, nav.TargetPosition);
		home.Call("_on_body_entered", p);
		Assert.Equal(Ability.Equip.Pickup, p.Equip.activeability);
		Assert.Equal("Score:\nAway:1       Home:0", label.Text);

		Take(Flag(m), ai);
		Assert.True(ai.hasflag);
		Boot.Step();
		Assert.Equal(aigoal.Position, nav.TargetPosition);
		aigoal.Call("_on_body_entered", ai);
		Assert.False(ai.hasflag);
		Assert.Equal("Score:\nAway:1       Home:1", label.Text);

		for (int i = 0; i < 4; i++)
		{
			Take(Flag(m), p);
			home.Call("_on_body_entered", p);
		}
		Boot.Step(2);
		Assert.True(m.GetNode<Emerod>("/root/ctf/Shards/Emerod").Visible);
		Assert.False(m.started);
		Assert.Equal(0, m.playerscore + m.aiscore);
		Assert.Equal(1, win());
	}

	[Fact]
	public void CtfTacklesOwnGoalAndTheFourTwoRoom()
	{
		var (m, ai, aigoal, home, p) = Ctf();
		// The AI tackles the carrier: the flag drops where the player stands.
		Take(Flag(m), p);
		p.Position = new Vector3(7, 0, 7);
		ai.Call("_on_hurtarea_body_entered", p);
		Assert.Equal(Ability.Equip.Pickup, p.Equip.activeability);
		Assert.Equal(7, Flag(m).Position.X);
		// Touching the carrying AI steals it back as a dropped flag.
		Boot.Step(101);
		Take(Flag(m), ai);
		ai.Call("_on_hurtarea_body_entered", p);
		Assert.False(ai.hasflag);
		// A carry into the AI's goal counts for the AI.
		Boot.Step(101);
		Take(Flag(m), p);
		aigoal.Call("_on_body_entered", p);
		Assert.Equal(1, m.aiscore);
		Assert.Equal(0, m.playerscore);

		m.aiscore = 4;
		m.playerscore = 2;
		var secret = Boot.Heard(60);
		Boot.Step(2);
		Assert.True(m.GetNode<Node3D>("/root/ctf/RoomEnterDoor").Visible);
		Assert.False(m.started);
		Assert.Equal(1, secret());
	}

	static Soldier Soldier(SoldierTeams teams, bool red, Vector3 at, Soldier s = null, bool sounds = true)
	{
		s ??= new Soldier();
		s.Position = at;
		var mesh = new MeshInstance3D();
		mesh.SetSurfaceOverrideMaterial(0, new ShaderMaterial());
		s.AddChild(mesh);
		s.Set("mesh", mesh);
		s.redteam = red;
		if (sounds) foreach (var n in new[] { "hurt", "attack", "die" }) s.AddChild(new AudioStreamPlayer3D { Name = n });
		teams.AddChild(s);
		return s;
	}

	[Fact]
	public void CampBattleTargetsFightsScoresAndEnds()
	{
		var teams = Scene<SoldierTeams>("camp");
		var p = Boot.Player(teams);
		Label rlabel = new(), blabel = new();
		Control royal = new(), rebel = new();
		foreach (var (k, v) in new (string, Node)[] { ("rscorelabel", rlabel), ("bscorelabel", blabel), ("RoyalWinShow", royal), ("RebelWinShow", rebel),
			("rprogress", new ProgressBar()), ("bprogress", new ProgressBar()), ("show", new Node3D()) })
		{
			teams.AddChild(v);
			teams.Set(k, v);
		}
		teams.Set("requiredscore", 2);
		teams.Set("periodicupdatetime", 1);
		// The sounds are optional children; these two have none.
		var red = Soldier(teams, true, new Vector3(0, 0, 0), sounds: false);
		var blue = Soldier(teams, false, new Vector3(0, 0, 5), sounds: false);
		var far = Soldier(teams, false, new Vector3(0, 0, 90));
		far.animated = false;
		var tank = Soldier(teams, true, new Vector3(0, 0, -90), new TankEnemy());
		ResourceLoader.Load<PackedScene>("uid://cd501nrx4knya"); // the tank's missile scene, loaded as what it is
		Boot.Enter(teams);
		Assert.Same(blue, red.target);
		Assert.Same(red, blue.target);

		// A tank's death before anyone joined scores nothing; one with no animation player punches and dies.
		tank.hp = 0;
		far.GetNode<RayCast3D>("RootNode/RayCast3D").Collider = red;
		far.hp = 0;
		Boot.Step();
		Assert.Equal(0, teams.bscore);

		teams.Call("JoinTeamBlue");
		tank.hp = 0;
		Boot.Step();
		Assert.Equal("1", blabel.Text);
		Assert.True(teams.DoesBlueTeamHavePlayer());
		Assert.Equal(new Vector3(0, -0.585f, 39), p.Position);

		// Red punches blue three times: blue sleeps, red scores, the label counts it at once, blue respawns.
		red.GetNode<RayCast3D>("RootNode/RayCast3D").Collider = blue;
		blue.Position = new Vector3(3, 0, 3);
		Boot.Step(6);
		Assert.Equal(1, teams.rscore);
		Assert.Equal("1", rlabel.Text);
		Boot.Step(2);
		Assert.Equal(new Vector3(0, 0, 5), blue.Position);

		// The second kill reaches requiredscore: the player's side lost.
		var lose = Boot.Heard((int)AudioManager.Ids.Booyousuck);
		Boot.Step(6);
		Assert.True(rebel.Visible);
		Assert.Equal(1, lose());
		Assert.False(GodotObject.IsInstanceValid(red) || GodotObject.IsInstanceValid(far));
		Boot.Step(3 * 60 + 2);
		Assert.False(rebel.Visible);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void RedShipFallsToTheFourthMissile()
	{
		var scene = Scene<Node3D>("camp");
		var tent = new Node3D();
		var bed = new mc_hospital_bed();
		bed.GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").SetSurfaceOverrideMaterial(0, new StandardMaterial3D());
		tent.AddChild(bed);
		var door = new Node3D { Visible = false };
		var ship = new RedShip();
		ship.Set("tent", tent);
		ship.Set("door", door);
		scene.AddChild(tent);
		scene.AddChild(door);
		scene.AddChild(ship);
		Boot.Enter(scene);
		for (int i = 0; i < 3; i++) ship.Call("_on_area_entered", new MCMissile());
		Boot.Step(2);
		Assert.False(door.Visible);
		var boom = Boot.Heard(91);
		ship.Call("_on_area_entered", new MCMissile());
		Boot.Step(2);
		Assert.True(door.Visible);
		Assert.False(GodotObject.IsInstanceValid(bed));
		// It explodes once, whatever hits it later.
		ship.Call("_on_area_entered", new MCMissile());
		Boot.Step(2);
		Assert.Equal(1, boom());
	}

	const string Bullet = "uid://bq8he8wa0pjqq";

	[Fact]
	public void CyberspacePlayerShootsEnemiesThatHurtBack()
	{
		var scene = Scene<Node3D>("cyberspace");
		PackedScene.Factory = path =>
		{
			if (path != Bullet) return null;
			var proj = new CsProj();
			var mesh = new MeshInstance3D { Name = "MeshInstance3D" };
			mesh.SetSurfaceOverrideMaterial(0, new StandardMaterial3D());
			proj.AddChild(mesh);
			return proj;
		};
		try
		{
			var me = new CSPlayer();
			me.AddToGroup("Player");
			scene.AddChild(me);
			var enemy = new CSEnemy { Position = new Vector3(0, 0, -40) };
			scene.AddChild(enemy);
			var ui = Boot.Hud<CsGameUi>(scene);
			Boot.Enter(scene);
			Assert.Empty(Boot.Tree.Errors);
			var bar = ui.GetNode<TextureProgressBar>("HBoxContainer/CSHp");
			Assert.Equal(20, bar.Value);
			int died = 0, hurt = 0, dead = 0;
			enemy.Died += () => died++;
			me.DamageTaken += () => hurt++;
			me.PlayerDied += () => dead++;

			// Forward moves along the head's -Z; the enemy comes at the player.
			Boot.Press("move_forward", 30);
			Assert.True(me.Position.Z < -0.5f);
			Assert.True(enemy.Velocity.Z > 0);
			// Backward moves along +Z, bounded as forward is.
			Boot.Press("move_back", 180);
			Assert.True(me.Position.Z > 0 && me.Velocity.Length() <= 30);

			// Shots every 0.25 s; each hit costs the enemy 1 hp; the third kills it once.
			for (int i = 0; i < 4; i++)
			{
				Boot.Press("meow");
				var shot = scene.GetChildren().OfType<CsProj>().Last();
				shot.Call("_on_body_entered", enemy);
				Boot.Step(15);
			}
			Assert.Equal(1, died);
			Boot.Step(30);
			Assert.False(GodotObject.IsInstanceValid(enemy));

			// Enemy contact: knock back, 1 damage, the bar follows; the lethal hit raises PlayerDied.
			var biter = new CSEnemy { Position = me.Position + new Vector3(0, 0, -1) };
			scene.AddChild(biter);
			biter.SlideCollisions.Add(new KinematicCollision3D { Collider = me, Normal = new Vector3(0, 0, -1) });
			Boot.Step();
			Assert.Equal(19, me.hp);
			Assert.Equal(19, bar.Value);
			Assert.Equal(1, hurt);
			me.hp = 1;
			Boot.Step(20);
			Assert.Equal(1, dead);
			Assert.Equal(0, me.hp);
		}
		finally { PackedScene.Factory = null; }
	}

	static (race, Label, Node3D, TextureRect, CharacterBody3D) Race(int pickups)
	{
		var scene = Scene<Node3D>("chess");
		var r = new race { Visible = false };
		Label ui = new();
		var key = new Node3D { Visible = false };
		TextureRect sign = new();
		foreach (var (k, v) in new (string, Node)[] { ("ui", ui), ("key", key), ("leIndicator", sign) })
		{
			scene.AddChild(v);
			r.Set(k, v);
		}
		for (int i = 0; i < pickups; i++) r.AddChild(new RaceCol());
		scene.AddChild(r);
		var car = new CharacterBody3D();
		car.AddToGroup("RaceCar");
		scene.AddChild(car);
		Boot.Enter(scene);
		return (r, ui, key, sign, car);
	}

	static void Drive(race r, CharacterBody3D car, int points)
	{
		r.Call("_on_body_entered", car);
		Boot.Step(5 * 60 + 2);
		foreach (var col in r.GetChildren().OfType<RaceCol>().Take(points).ToList()) col.Call("_on_body_entered", car);
	}

	[Fact]
	public void RaceLossZeroKeyAndExactlySeventyFiveWins()
	{
		var (r, ui, key, sign, car) = Race(85);
		var boo = Boot.Heard(13);
		var win = Boot.Heard(23);
		// A first run under 74 is a loss when the 60 s run out.
		Drive(r, car, 10);
		Assert.Equal("Race", r.GetNode("%UserInterface").GetChildren().OfType<DialogBox>().Last().key);
		Boot.Step();
		Assert.Equal("Time Left: 59 Score: 10", ui.Text);
		Boot.Step(60 * 60 + 5);
		Assert.False(r.racin || key.Visible);
		Assert.Equal(1, boo());
		// After a loss, a run of zero shows the key.
		Drive(r, car, 0);
		r.Call("_on_finish_line_body_entered", car);
		Assert.True(key.Visible && sign.Visible);
		key.Visible = false;
		// Exactly 75 wins the race flag and the key; a won race is not launched again, and entering twice made one race.
		r.Call("_on_body_entered", car);
		Drive(r, car, 75);
		r.Call("_on_finish_line_body_entered", car);
		Assert.True(key.Visible && Flags.array[(int)Flags.Saves.WonTheRace]);
		Boot.Step();
		Assert.Equal(1, win());
		key.Visible = false;
		r.Call("_on_body_entered", car);
		Boot.Step(61 * 60);
		Assert.False(r.racin || key.Visible);
		Assert.Equal(1, win());
	}

	[Fact]
	public void ChessBalloonsFlowersAndDance()
	{
		var c = Scene<chess>("chess");
		var p = Boot.Player(c);
		Boot.Hud(c);
		var door = new Node3D { Visible = false };
		c.AddChild(door);
		c.Set("ledoor", door);
		var balloons = Enumerable.Range(0, 5).Select(_ => new balloon()).ToList();
		foreach (var b in balloons) { c.AddChild(b); b.Connect(balloon.SignalName.balloonPopped, new Callable(c, "_on_balloon_popped")); }
		var dance = new ChessDance { Visible = false };
		c.AddChild(dance);
		Boot.Enter(c);
		var pop = Boot.Heard(59);
		var opened = Boot.Heard(60);
		foreach (var b in balloons.Take(4)) b.crossbowShot();
		Assert.False(door.Visible);
		balloons[4].crossbowShot();
		Assert.True(door.Visible);
		Boot.Step();
		Assert.True(pop() > 0 && balloons.All(b => !GodotObject.IsInstanceValid(b)));
		Assert.Equal(1, opened());

		c.Call("WarpReveal");
		Assert.True(c.GetNode<Node3D>("Shards/Flowers").Visible);
		Assert.Equal(new Vector3(334.74f, 38.0f, 0.256f), p.Position);
		var path = c.GetNode<MeshInstance3D>("NavigationRegion3D/MeshInstance3D");
		path.Visible = false;
		for (int i = 0; i < 3; i++) c.Call("FlowerGet");
		Assert.False(path.Visible);
		c.Call("FlowerGet");
		Assert.True(path.Visible);
		Assert.False(c.GetNode<CollisionShape3D>("NavigationRegion3D/MeshInstance3D/StaticBody3D/CollisionShape3D").Disabled);
		Assert.True(Flags.array[(int)Flags.Saves.UnlockedFlowerworld]);

		dance.Call("Activate");
		Assert.True(dance.Visible);
		Assert.Equal("dance", dance.GetNode<AnimationPlayer>("AnimationPlayer").CurrentAnimation);
	}
}
