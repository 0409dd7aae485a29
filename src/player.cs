/*
 * Drives a Godot 3D character each physics frame. It reads input, picks a state from floor contact
 * and input direction, blends velocity toward a target for that state, then moves with
 * MoveAndSlide, or steps the position directly in noclip. A spring-arm gimbal carries the camera,
 * either eased behind the body in third person or fixed above it in first person. The camera mode
 * lives in a shared flag array that firstperson and thirdperson keep in step with FP.Current.
 * Health, noclip and spawn position are static, so every instance shares them; DED puts hp back to
 * 6 after requesting a scene load.
 */
using Godot;
using System;

public partial class player : CharacterBody3D
{
	/// <summary>
	/// currState is re-chosen every physics frame from IsOnFloor and the input direction; only
	/// takeDamage sets Dead, which halts physics and animation updates.
	/// </summary>
	public enum State
	{
		FloorMoving = 0,
		FloorStatic = 1,
		AirMoving = 2,
		Dead = 3,
	}

	const float RUN_SPEED = 6.0f;
	const float JUMP_FORCE = 9.5f;
	const float ACCELERATION = 6.5f;
	const float SOFT_VEL = 2.5f;
	const float FRICTION = 4.5f;
	public static float noclipspeed = 0.25f;
	public static int hp = 6;

	public static bool noclipin;
	float gravity = (float)ProjectSettings.GetSetting("physics/3d/default_gravity").AsDouble();
	State currState;
	[Export]
	public Ability Equip;
	byte idleCount = 0;
	public Node3D model;
	AnimationPlayer Animation;
	Skeleton3D skeleton;
	CameraMovement spring_arm;
	const int MaxJumpTime = 2;
	/// <summary>
	/// Jumping is allowed while jtime is above zero. It starts at MaxJumpTime*5 = 10, is reset on
	/// the floor, and counts down once per airborne physics frame, so a jump is still possible
	/// during the first ten frames after leaving the ground.
	/// </summary>
	sbyte jtime = MaxJumpTime*5;
	Camera3D camera;
	public Camera3D FP;
	public static float conviction;
	Label3D UsernameLabel;
	AudioManager audio;
	/// <summary>
	/// knock is added to the velocity for a single frame and then cleared.
	/// </summary>
	public Vector3 knock = new Vector3();
	MeshInstance3D mesh;
	public static Vector3 initpos;
	public bool mounted = false;
	[Export]
	public float speedsubtract = 0;

	XRCamera3D vrcam;
	public SubViewport vrui;
	public Hat hat;
	public CosmeticParticles particle;
	public Glasses glasses;

	public override void _Ready()
	{    
		var SArm = GetNode<SpringArm3D>("Gimbal/SpringArm3D");
		// Excluding the player's own body keeps the spring arm from pulling the camera in against
		// the character.
		SArm.AddExcludedObject(GetRid());

		model = GetNode<Node3D>("RootNode");
		mesh = GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
		Animation = GetNode<AnimationPlayer>("RootNode/AnimationPlayer");
		spring_arm = GetNode<CameraMovement>("%Gimbal");
		camera = GetNode<Camera3D>("Gimbal/SpringArm3D/Camera3D");
		audio = GetNode<AudioManager>("/root/AudioManager");
		skeleton = GetNode<Skeleton3D>("RootNode/cu_cat/Skeleton3D");

		// The mesh's first surface material is cast to StandardMaterial3D, given the skin texture,
		// and then set as the override.
		StandardMaterial3D material = (StandardMaterial3D)mesh.GetActiveMaterial(0);
		if(!GameManager.usecustomskin)
		{
			material.AlbedoTexture = (CompressedTexture2D)ResourceLoader.Load(GameManager.skinsArray[GameManager.currSkin]);
		}
		else{
			material.AlbedoTexture = GameManager.customskin;
		}
		
		mesh.MaterialOverride = material;  
		initpos = Position;
		FP = GetNode<Camera3D>("Gimbal/FP");
		hat = GetNode<Hat>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D/hat");
		particle = GetNode<CosmeticParticles>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D3/Cosmetic");
		// Both mode methods call Equip.ChangeGrabber, so the exported Equip must be assigned
		// before _Ready runs.
		if(Flags.array[(int)Flags.Saves.FirstPerson])
		{
			firstperson();
		}
		else thirdperson();

		skeleton.RotationDegrees = new Vector3(0, -180, 0);
		spring_arm.RotationDegrees = RotationDegrees;
		spring_arm.GlobalPosition = GlobalPosition;
		glasses = GetNode<Glasses>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D4/glasses");
	}
	private bool isMoving()
	{
		// Only horizontal speed above 1 on X or Z counts as moving, so falling straight down does
		// not start the walk animation.
		if(Math.Abs(Velocity.X) > Math.Abs(1) || Math.Abs(Velocity.Z) > Math.Abs(1))
		{
			return true;
		}
		return false;
	}
	public override void _PhysicsProcess(double delta)
	{
		// The transform is sent before the Dead check, so peers keep receiving it after death.
		if(KaiMultiplayer.client.IsConnected)
		{
			KaiMultiplayer.SendTransform(GlobalPosition, model.GlobalRotation, spring_arm.Basis.Z);
		}
		if(currState == State.Dead) return;
		PlayerAnimations();
		var velocity = Velocity;

		if(!Flags.array[(int)Flags.Saves.FirstPerson])
		{
			// At 60 fps the weight is 6.5/60 ≈ 0.11, so the gimbal closes about 11% of the gap
			// each frame.
			spring_arm.Position = spring_arm.Position.Lerp(Position, (float)delta * ACCELERATION);
		}
		else spring_arm.Position = Position + new Vector3(0, 1, 0);
		if(GameManager.hascontrol)
			CameraProcess(delta);
		Vector3 direction = Vector3.Zero;
		if(GameManager.hascontrol)
		{
			direction = InputProcess();

			if(Input.IsActionJustPressed("jump") &&  jtime > 0 && !noclipin)
			{
				velocity.Y = JUMP_FORCE;
				audio.Play((int)AudioManager.Ids.SfxJump, 1f, 0, 0.1f);
			}
			// The noclip vertical step is a fixed noclipspeed per physics frame and is not scaled
			// by delta.
			if(noclipin)
			{
				if(Input.IsActionPressed("jump"))
					Position = new Vector3(Position.X, Position.Y + noclipspeed, Position.Z);
				if(Input.IsActionPressed("gamespeed"))
					Position = new Vector3(Position.X, Position.Y - noclipspeed, Position.Z);
			}
			if(Input.IsActionJustPressed("meow"))
			{
				// GD.RandRange with integers includes both ends, so each of the six cases can be
				// picked.
				switch(GD.RandRange(0,5))
				{
					case 0:
						audio.Play((int)AudioManager.Ids.Meow1);
						break;
					case 1:
						audio.Play((int)AudioManager.Ids.Meow2);
						break;
					case 2:
						audio.Play((int)AudioManager.Ids.Meow3);
						break;
					case 3:
						audio.Play((int)AudioManager.Ids.Meow4);
						break;
					case 4:
						audio.Play((int)AudioManager.Ids.Meow5);
						break;
					case 5:
						audio.Play((int)AudioManager.Ids.Meow6);
						break;
				}
				KaiMultiplayer.SendMeow();
				Animation.Play("A_cry");
			}
		}


		// Releasing jump while still rising cuts upward speed to 70%, which shortens the jump.
		if(Input.IsActionJustReleased("jump") && velocity.Y > 0)
		{
			velocity.Y *= 0.7f;
		}
		if(!IsOnFloor())
		{
			velocity.Y -= gravity * (float)delta;
			if(jtime > 0)
			{
				jtime--;
			}
		}
		// Input is turned by the gimbal's yaw and normalized, so diagonals are no faster and a
		// zero vector stays zero. In VR mode the raw input axes are used.
		if(!GameManager.VRmode)
			direction = direction.Rotated(Vector3.Up, spring_arm.Rotation.Y).Normalized();
		if(IsOnFloor())
		{
			jtime = MaxJumpTime*5;
			if(direction != Vector3.Zero)
			{
				currState = State.FloorMoving;
			}
			else{
				currState = State.FloorStatic;
			}
		}
		else{
			currState = State.AirMoving;
		}
		

		switch(currState)
		{
			case State.FloorMoving:
				// At 60 fps the weight is 2/60 ≈ 0.033. The target has Y = 0, so vertical speed on
				// the floor also eases toward 0.
				velocity = velocity.Lerp(direction * (RUN_SPEED - speedsubtract), 2.0f * (float)delta); //floor moving
				break;
			case State.AirMoving:
				{
					// The projection uses Velocity from the previous frame, not the local copy.
					// Example at delta 1/60: the step is 2.5*(1/60)*6 = 0.25, capped at RUN_SPEED
					// minus the current speed along direction. A zero direction adds nothing.
					float CurrVelo = Velocity.Dot(direction);
                	float AddVelo = RUN_SPEED - CurrVelo;
                	if (AddVelo <= 0)
                	    break;
					float AccelerationVelo = SOFT_VEL * (float)delta * RUN_SPEED;
                	if (AccelerationVelo > AddVelo)
                	    AccelerationVelo = AddVelo;
                	velocity +=  AccelerationVelo * direction;
				}
				break;
			default:
				// At 60 fps the weight is 4.5/60 = 0.075 toward a full stop.
				velocity = velocity.Lerp(Vector3.Zero, FRICTION * (float)delta); //floor static and any other
				break;
		}

		Velocity = velocity + knock;
		knock = Vector3.Zero;
		if(!noclipin)
			MoveAndSlide();
		else{
			if(direction != Vector3.Zero)
			{
				Position+=(direction * noclipspeed);
			}
		}
		// These collisions come from this frame's MoveAndSlide. In noclip they are whatever the
		// last MoveAndSlide call reported.
		for(int i = 0; i < GetSlideCollisionCount(); i++)
		{
			KinematicCollision3D collision = GetSlideCollision(i);
			if(collision.GetCollider() is RigidBody3D rb)
			{
				// There is a 1-in-1000 chance per rigid-body contact per frame, and each knock
				// axis gets an integer from 0 to 25.
				if(GD.RandRange(0,999) == 0 && !mounted)
				{
				    audio.Play((int)AudioManager.Ids.CatScrem);
					knock = new Vector3(GD.RandRange(0,25),GD.RandRange(0,25),GD.RandRange(0,25));
				}
				// A body above the player gets an impulse scaled by the average of X and Z
				// velocity. For example, velocity (4,0,2) gives |3|*2.5 = 7.5. A body not above it
				// gets a constant force of RUN_SPEED.
				if(rb.Position.Y > Position.Y)
				{
					rb.ApplyCentralImpulse(-collision.GetNormal() * (SOFT_VEL * Math.Abs((Velocity.X + Velocity.Z)/2f))); //crash
				}
				else{
					rb.ApplyCentralForce(-collision.GetNormal() * RUN_SPEED); //push
				}
			}
		}
	}
	private void PlayerAnimations()
	{
		if(currState == State.Dead) return;
		if(isMoving())
		{
			Animation.Play("A_walk", -1, 1.5f);
			idleCount=0;
		}
		else{
			// Idle plays A_idle four times, then B_idle four times, then C_Sleep on repeat.
			// idleCount stops at 8.
			if( idleCount < 4 && !Animation.IsPlaying() )
			{
				Animation.Play("A_idle", -1, 0.7f);
				idleCount+=1;
			}
			else if( idleCount < 4*2 && !Animation.IsPlaying() )
			{
				Animation.Play("B_idle");
				idleCount+=1;
			}
			else{
				if(!Animation.IsPlaying()) Animation.Play("C_Sleep");
			}
		}
	}
	public void SetVelocity(Vector3 newVelocity)
	{
		Velocity = newVelocity;
	}
	void CameraProcess(double delta)
	{
		if(!mounted)
		{
			var model_rotation = model.GlobalRotation;
			if(!GameManager.VRmode)
			{
				// LerpAngle takes the shortest way around, so the model never spins the long way
				// when the yaw wraps past ±π.
				model_rotation.Y = Mathf.LerpAngle(model.GlobalRotation.Y, spring_arm.Rotation.Y, (float)delta*12);
				model.GlobalRotation = model_rotation;
			}
		}
	}
	public void takeDamage(Node source, int amount)
	{
		if(currState == State.Dead) return;
		audio.Play((int)AudioManager.Ids.OwMeow);
		// hp is static, so damage carries across player instances.
		hp -= amount;
		if(hp <= 0)
		{
			currState = State.Dead;
			GameUI.showImg("uid://cuf70mavw40mu", 10 * 1000);
			audio.Play((int)AudioManager.Ids.Booyousuck);
			Animation.Play("C_Sleep");
			GetTree().CreateTimer(2.0f).Timeout += DED;
		}
	}
	Vector3 InputProcess()
	{
		var direction = Vector3.Zero;
		
		if(!mounted)
		{
			direction.X = Input.GetAxis("move_left", "move_right");
			// GetAxis returns positive minus negative, so forward gives -1 on Z, which is Godot's
			// forward direction.
			direction.Z = Input.GetAxis("move_forward", "move_back");
			if(Input.IsActionJustPressed("camera"))
			{
				if(!FP.Current)
				{
					firstperson();
				}
				else
				{
					thirdperson();
				}
			}
		}
		// The toggle is disabled in noclip because the gamespeed action is reused there for
		// descending.
		if(Input.IsActionJustPressed("gamespeed") && !noclipin)
        {
            if(Engine.TimeScale != 0.5)
            {
                Engine.TimeScale = 0.5;
                AudioServer.PlaybackSpeedScale = 0.5f;
            }
            else
            {
                Engine.TimeScale = 1;
                AudioServer.PlaybackSpeedScale = 1f;
            }
        }
		return direction;
	}
	public void Dash()
	{
		// _PhysicsProcess starts from this Velocity, so the dash then decays through the normal
		// state blending.
		Velocity = -spring_arm.GlobalTransform.Basis.Z * 15;
	}
	public void rotateCamera(Vector3 rotate)
	{
		// Snaps the gimbal to the player and turns the model to the new yaw without easing.
		spring_arm.Position = Position;
		spring_arm.Rotation = rotate;
		var rotation = model.GlobalRotation;
		rotation.Y = spring_arm.Rotation.Y;
		model.GlobalRotation = rotation;
	}
	public Vector3 GetCamPos()
	{
		// The saved camera-mode flag chooses which camera reports the position.
		if(Flags.array[(int)Flags.Saves.FirstPerson])
		{
			return FP.GlobalPosition;
		}
		else return camera.GlobalPosition;
	}
	public Vector3 getCamRotation()
	{
		if(Flags.array[(int)Flags.Saves.FirstPerson])
		{
			return spring_arm.GlobalRotation;
		}
		else return camera.GlobalRotation;
	}
	private void firstperson()
	{
		spring_arm.camera = FP;
		FP.Current = true;
		Equip.ChangeGrabber(true);
		// Flags.array[(int)Flags.Saves.FirstPerson] holds the camera mode; it is read in _Ready, _PhysicsProcess and the
		// camera getters, so it must stay in step with FP.Current.
		Flags.array[(int)Flags.Saves.FirstPerson] = true;
	}
	private void thirdperson()
	{
		Flags.array[(int)Flags.Saves.FirstPerson] = false;
		spring_arm.camera = camera;
		FP.Current = false;
		Equip.ChangeGrabber(false);
	}

	private void DED()
	{
		GetNode<Load>("/root/Load").LoadScene("uid://et0uuyltq600", true);
		// hp is static, so it is restored here for the next life.
		hp = 6;
	}
}
