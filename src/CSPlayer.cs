using Godot;

public partial class CSPlayer : CharacterBody3D
{
	//references to things
	Node3D firearea, head, model;
	PackedScene bulletscene;
	AudioManager Audio;
	float accel = 0;
	const float max_acceleration = 30;
	const float deceleration = 3.5f;
	const int damageTest = 1;
	public sbyte hp = 20;
	float iframes, cooldown;

	[Signal]
	public delegate void PlayerDiedEventHandler();
	[Signal]
	public delegate void DamageTakenEventHandler();

	public override void _Ready()
	{	//set up stuff
		if (KaiMultiplayer.client.IsConnected)
		{ KaiMultiplayer.SendAbility((byte)Ability.Equip.CSShoot); }
		bulletscene = GD.Load<PackedScene>("uid://bq8he8wa0pjqq");

		model = GetNode<Node3D>("collide");
		head = GetNode<Node3D>("Head");
		firearea = GetNode<Node3D>("FireArea");
		player.initpos = base.GlobalPosition; //dev usage
	}

	//gets called at the fixed physics rate, unlike _Process, which is tied to user fps.
	public override void _PhysicsProcess(double delta)
	{
		var velocity = base.Velocity;
		//cooldown ticks
		if (iframes > 0)
			iframes -= (float)delta;
		if (cooldown > 0)
			cooldown -= (float)delta;

		float input_y = Input.GetAxis("move_back", "move_forward") * 2.0f; //gets two key directions on an axis |  -1     0     1  |
		var accumulate = Quaternion.Normalized(); //inits a quaternion value as the body rotation
		// Weight 20*delta is about 0.33 per tick at 60 Hz.
		accumulate = accumulate.Slerp(Quaternion.FromEuler(head.Rotation).Normalized(), (float)delta * 20);
		base.Rotation = accumulate.GetEuler(EulerOrder.Yxz); //turns the body towards the head rotation

		var movable = -head.Transform.Basis.Z; //forward direction of the head
		if (input_y != 0)
		{ //if you are pressing a key vs not pressing any keys
			// input_y ranges from -2 to 2: its sign picks the forward or backward target and its size
			// is the weight. At 60 Hz, full input gives about 0.033 per tick.
			velocity = velocity.Lerp((input_y > 0 ? movable : -movable) * max_acceleration, Mathf.Abs(input_y) * (float)delta);
		}
		else velocity = velocity.Lerp(Vector3.Zero, deceleration * (float)delta); //lerp between velocity going to 0
		base.Velocity = velocity;
		MoveAndSlide();
		//now we check for collisions
		for (int i = 0; i < GetSlideCollisionCount(); i++)
		{
			var c = GetSlideCollision(i);
			// Other bodies are skipped; enemies apply their own knock on contact.
			if (c.GetCollider(0) is CharacterBody3D) continue; //fly through other bodies
			Knock(c.GetNormal(0), 12); //else, you bounce off the thing you hit
		}
		head.Position = head.Position.Lerp(Position, (float)delta * 6.5f); //delta transition head over to body position
		if (KaiMultiplayer.client.IsConnected)
		{
			KaiMultiplayer.SendTransform(GlobalPosition, this.model.GlobalRotation, head.Basis.Z);
		}
		if (Input.IsActionJustPressed("meow")) Shoot();
	}

	//player can knock around other players/ world things
	public void Knock(Vector3 dir, byte strength)
	{
		//determines both the dir for the player to be knockedback and how far in that dir
		Velocity = dir * strength;
	}

	//take damage and death
	public void takeDamage(Node3D source, sbyte amount)
	{
		// Damage during the 0.25 s of i-frames is ignored, so enemy contact every tick lands about
		// four times a second. A lethal hit takes hp to 0 and raises PlayerDied once.
		if ((hp - amount > 0) && iframes <= 0f)
		{ //if they have any hp left, and do {x} damage, and are free of active i-frames, grant i-frames
			iframes = 0.25f;
			hp -= amount; //THEN hp goes down, inform damaged
			EmitSignal(SignalName.DamageTaken);
		}
		else if (iframes <= 0f && hp > 0) //if they're out of i-frames and no hp left, emit death
		{
			hp = 0;
			EmitSignal(SignalName.PlayerDied);
		}
	}

	void Shoot()
	{
		if (cooldown <= 0f)
		{
			var bullet = bulletscene.Instantiate<CsProj>(); //setup genstate for proj
			bullet.Rotation = Rotation; //rotates the proj to the player
			bullet.speed = 0.8f;
			GetParent().AddChild(bullet, false, InternalMode.Disabled); //sends the projectile off into the sunset.
			// Set after AddChild so the global position resolves inside the tree.
			bullet.GlobalPosition = firearea.GlobalPosition; //NOW, the projectile is placed at the firearea
			cooldown = 0.25f;
			if (KaiMultiplayer.client.IsConnected)
			{
				KaiMultiplayer.SendAbility((byte)Ability.Equip.CSShoot);
				KaiMultiplayer.SendAbilUsage();
			}
		}
	}
}
