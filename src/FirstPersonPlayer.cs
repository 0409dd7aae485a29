using Godot;
using System;

public partial class FirstPersonPlayer : CharacterBody3D {
	public Camera3D camera;

	// charachter movement variables
	const float WALKSPEED = 4.25f;
	const float RUNSPEED = 6.5f;
	const float CROUCHSPEED = 2.25f;
	const float ACCEL = 2.25f;
	const float STOP = 4.5f;
	const float AIRCONTROL = 0.8f;
	const float GRAVITY = -9.8f;
	const float JUMPIMPULSE = 3.5f;

	public static bool noclip = false;
	public static float noclipspeed = 2f;

	public float health = 1f;
	public float stamina = 1f;
	public static bool hascontrol = true;

	public float stress = 0f;
	public float sdelta;

	//~ GRAPHICS STUFF

	// Nodes
	Node3D ViewModelL;
	Node3D ViewModelR;
	Node3D Head;
	Node3D ViewModelCam;
	
	//We need a default position for the gun, so we can rotate it live
	Vector3 ViewModelIdlePosL;
	Vector3 ViewModelIdleRotL;
	Vector3 ViewModelIdlePosR;
	Vector3 ViewModelIdleRotR;
	Vector3 ViewModelCamInitPos;

	//Audio Manager Reference
	AudioManager Audio;

	AnimationPlayer Animation;

	//model
	Node3D model;

	//~ View Animation variables
	float idleTime = 0f;
	float fsTime = 0f;
	float jTime = 0f;
	float vTime = 0f;

	//Ability
	public FirstPersonAbility ability;

	private bool dead = false;

	//~ CROUCH BETA
	RayCast3D SurfaceDetect;
	private bool crouched = false;
	CollisionShape3D Collision;

	//physics states
	public enum PhysicStates {
		FloorStatic,
		FloorMoving,
		Air
	}

	public PhysicStates currentState = PhysicStates.FloorStatic;



	public override void _EnterTree() {
		ability = GetNode<FirstPersonAbility>("Ability");
	}

	public override void _Ready(){
		// getting models
		ViewModelCam = GetNode<Node3D>("View/SubViewport/ViewModel/Camera3D");
		ViewModelCamInitPos = ViewModelCam.Position;
		Head = GetNode<Node3D>("Head");
		model = GetNode<Node3D>("Armature/Skeleton3D");
		Animation = GetNode<AnimationPlayer>("AnimationPlayer");
		camera = GetNode<Camera3D>("%Camera3D");
		
		ViewModelL = GetNode<Node3D>("View/SubViewport/ViewModel/ViewModelArmL/ViewArm");
		ViewModelR = GetNode<Node3D>("View/SubViewport/ViewModel/ViewModelArmR/ViewArm");

		//setting default pos of gun
		ViewModelIdlePosL = ViewModelL.Position; 
		ViewModelIdleRotL = ViewModelL.Rotation; 
		ViewModelIdlePosR = ViewModelR.Position; 
		ViewModelIdleRotR = ViewModelR.Rotation; 

		Audio = GetNode<AudioManager>("/root/AudioManager");

		SurfaceDetect = GetNode<RayCast3D>("SurfaceDetect");
		Collision = GetNode<CollisionShape3D>("CollisionShape3D");
		HurtMask = GetNode<TextureRect>("View/HurtMask");

	}

	public override void _Process(double delta){
		//Lerp ViewModels
		ViewModelL.Position = ViewModelL.Position.Lerp(ViewModelIdlePosL, 5f * (float)delta);
		ViewModelL.Rotation = ViewModelL.Rotation.Lerp(ViewModelIdleRotL, 5f * (float)delta);

		ViewModelR.Position = ViewModelR.Position.Lerp(ViewModelIdlePosR, 5f * (float)delta);
		ViewModelR.Rotation = ViewModelR.Rotation.Lerp(ViewModelIdleRotR, 5f * (float)delta);
	}

	// character velocity
	private Vector3 velocity;

	public override void _PhysicsProcess(double delta){
		//count down the footstep timer
		if (fsTime > 0) {
			fsTime -= (float)delta;
		}

		sdelta = (float)delta;

		//make model follow Camera Rotation so it looks right!
		model.Rotation = new Vector3(
			model.Rotation.X,
			camera.Rotation.Y,
			model.Rotation.Z
		);
		
		Vector3 rawDir = InputProcess();
		float speed = WALKSPEED;

		// Sprint drains a full bar in 10 s; once stamina hits zero the player is exhausted and
		// cannot sprint again until it refills to 1, which takes 15 s from empty.
		if (Input.IsActionPressed("sprint") && stamina > 0 && !exausted) {
			speed = RUNSPEED;
			stamina -= (float)delta / 10;
		} else {
			if (stamina <= 0) {
				exausted = true;
			}

			if (stamina < 1) {
				stamina += (float)delta / 15;
			}

			// Exhaustion clears only at a full bar, so releasing sprint at 0.5 stamina does not
			// let the player sprint again until it is back to 1.
			if (exausted && stamina >= 1) {
				exausted = false;
			}
		}

		// Crouch overrides sprint, but stamina still drains while sprint is held and crouched.
		if (crouched) {
			speed = CROUCHSPEED;
		}

		//~IDLE RESET
		if (rawDir == Vector3.Zero) {
			idleTime += (float)delta;
		} else {
			idleTime = 0;
		}

		Vector3 dir = Vector3.Up;

		//~ dir: Vector3 contains input direction each frame so it's locally dependand.
		// make it global
		dir = rawDir.Rotated(dir, this.camera.GlobalTransform.Basis.GetEuler().Y).Normalized();
		int soundType = 0; // 0 default 1 grass 2 metal

		// Add the gravity.
		if (IsOnFloor()){
			//~play run sound
			if(fsTime <= 0f && isMoving())
			{
				if(SurfaceDetect.IsColliding()){
					GodotObject @object = SurfaceDetect.GetCollider();

					if(@object is StaticBody3D staticBody){

						if(staticBody.IsInGroup("metal")){
							soundType += 2;
						}  else if(staticBody.IsInGroup("grass")){
							soundType += 1;
						}
							staticBody.GetMeta("surface", 0);
					}
				}

				//play corrispondant footstep sound
				Audio.Play((int)AudioManager.Ids.Footstep);
				if(speed == RUNSPEED){
					fsTime = 0.15f;
				} else {
					fsTime = 0.4f;
				}
			}

			//do JumpTime
			jTime = 0.1f;

			//change state
			currentState = dir == Vector3.Zero ? PhysicStates.FloorStatic : PhysicStates.FloorMoving;
		} else {
			// Off the floor the player is in the air whatever its horizontal speed.
			if (!IsOnFloor()){
				currentState = PhysicStates.Air;
				vTime -=(float)delta;
				if(jTime > 0f){
					jTime -= (float)delta;
				}
			} else {
				if(dir == Vector3.Zero && IsOnFloor()) {
					currentState = PhysicStates.FloorStatic;
				}
			}
		}

		// ADD GRAAAAVITY!
		velocity.Y += GRAVITY * (float)delta;

		switch(currentState) {
			case PhysicStates.FloorMoving:
				// Ground motion eases toward dir*speed instead of snapping; the lerp also pulls Y
				// toward 0, which damps the gravity just added.
				velocity = velocity.Lerp((dir * speed), ACCEL * (float)delta);
				ViewBob((float)delta, speed);

				break;

			case PhysicStates.Air:
				// Try to reach from VelocityAlongTheAccelerationAxis that is the same as with moveSpeed = walkspeed
				float presentSpeed = velocity.Dot(dir);

				float wishSpeed = WALKSPEED - presentSpeed;

				if (wishSpeed > 0) {

					float accelerationRate = AIRCONTROL * (float)delta * WALKSPEED;
				
					if (accelerationRate > wishSpeed) {
						accelerationRate = wishSpeed;
					}

					velocity += accelerationRate * dir;
				}

				break;

			case PhysicStates.FloorStatic:
				velocity = velocity.Lerp(new Vector3(0, 0, 0), STOP * (float)delta);
			break;
		}

		//~ JUMP
		if (Input.IsActionJustPressed("ui_accept")) {
			//Handle the norma jump
			if (jTime > 0f) {
				jTime = 0f;
				velocity.Y = JUMPIMPULSE;
			}

			//handle the player noclip function
			if (noclip) {
				Position = new Vector3(Position.X ,Position.Y + noclipspeed, Position.Z);
			}
		}
		
		//~Physics Move
		// Apply final velocity to charachter
		Velocity = velocity;
		// In noclip MoveAndSlide is skipped, so velocity and gravity have no effect and the body
		// is moved by position directly, passing through geometry.
		if (!noclip) { // What's noclip? it's impulse speed to look like flying.
			MoveAndSlide(); //monke move YAY
		} else if (noclip && dir != Vector3.Zero) {
			Position += dir * noclipspeed;
		}

		//Grab the RigidBody3D that are on our spaces and set the force we want to apply to them
		for (int i = 0; i < GetSlideCollisionCount(); i++) {
			var c = GetSlideCollision(i);

			if (c.GetCollider(0) is RigidBody3D) {
				var rb = (RigidBody3D)c.GetCollider(0);

				/*Using apply central force on an object will make it move to the same direction as our player
				but with the power we specify in the second argument. In this case it's our collision normal
				inverted with a negative vector3 and multiplied by a small number.*/
				if (rb.Position.Y > Position.Y) {
					rb.ApplyCentralImpulse(
						-c.GetNormal(0) *
						(0.25f * Math.Abs((Velocity.X + Velocity.Z) / 2))
					);
				} else {
					rb.ApplyCentralForce(c.GetNormal(0) * 2f);
				}
			}
		}
	}

	TextureRect HurtMask;

	public void takeDamage(Node source, float Damage) {
		// Damage is ignored once health is down to zero, so Die runs once.
		if (health > 0){
			//Feedback stuff
			HurtMask.Modulate = new Color(1, 1, 1);
			// The hurt mask is set fully opaque, then faded to transparent over 0.25 s.
			GetTree().CreateTween().TweenProperty(HurtMask, "modulate", new Color(1, 1, 1, 0), 0.25f);

			// Take the damage
			health -= Damage;

			if(health <= 0) {
				Die();
			}
		}
	}

	public void Animate() {
	}

	void _on_animation_finished(string animname) {
		if (animname == "Idle") {
			idleTime = 0;
		}
	}

	private Vector3 InputProcess() {
		Vector3 moveDir = Vector3.Zero;
		if (hascontrol) {
			moveDir.X = Input.GetAxis("move_left", "move_right");
			moveDir.Z = Input.GetAxis("move_forward", "move_back");
		}
		return moveDir;
	}

	bool exausted = false;

	/// <summary>
	/// hascontrol is static, so losing control here affects every instance and persists across
	/// scene loads until it is set back to true.
	/// </summary>
	private void Die() {
		hascontrol = false;
		// The camera drops to the body's origin height to show the player fallen.
		camera.Position = new Vector3(camera.Position.X, 0, camera.Position.Z);
		dead = true;
	}

	private bool isMoving() {
		//check if input on horizontal velocity
		if (Math.Abs(Velocity.X) > Math.Abs(1) || Math.Abs(Velocity.Z) > Math.Abs(1)) {
			return true;
		} else {
			return false;	
		}
	}

	private void ViewBob(float delta, float speed) {
		if (Math.Abs(Velocity.X) < 0.1f && Math.Abs(Velocity.Z) < 0.1f) {
			// A fixed 0.1 factor per call makes the return speed depend on frame rate.
			ViewModelCam.Position = ViewModelCam.Position.Lerp(ViewModelCamInitPos, 0.1f);
		} else {
			vTime += delta;
			// The offset is cos(vTime*speed) scaled by delta, so the bob frequency grows with
			// speed and the amplitude shrinks at higher frame rates.
			float t = (float)Math.Cos(vTime * speed);
			ViewModelCam.Position = new Vector3(
				ViewModelCamInitPos.X + t * delta,
				ViewModelCamInitPos.Y + t * delta,
				ViewModelCamInitPos.Z + t * delta
			);
		}

	}

	public override void _UnhandledInput(InputEvent @event) {
		if (dead && @event.IsActionPressed("click")) {
			GetNode<Load>("/root/Load").LoadScene("res://Scenes/System/GameOver.tscn", true);
			hascontrol = true;
		}

		if (!ability.Looking && hascontrol) {

			//~ CROUCH
			if (@event.IsActionPressed("camera")) {
				 if (!noclip) {
					// Crouching halves both the camera height and the capsule, and standing
					// doubles them back, so the two must stay paired or the heights drift.
					crouched = !crouched;

					if (crouched) {
						camera.Position = new Vector3(camera.Position.X ,camera.Position.Y / 2, camera.Position.Z);
						CapsuleShape3D s = Collision.Shape as CapsuleShape3D;
						// The shape is a shared resource, so changing Height also changes any
						// other node using the same capsule.
						s.Height /= 2;

						Collision.Shape = s;
						
						
					} else {
						camera.Position = new Vector3(camera.Position.X, camera.Position.Y * 2, camera.Position.Z);
						CapsuleShape3D s = Collision.Shape as CapsuleShape3D;
						s.Height *= 2;

						Collision.Shape = s;
					}
				 } else {
					// In noclip the crouch key descends by noclipspeed instead of crouching.
					this.Position = new Vector3(Position.X ,Position.Y - noclipspeed, Position.Z);
				 }
			}

			//~CAM INPUT
			if (@event is InputEventMouseMotion mouseEvent && !GameManager.mobile) {
				const float sc = 76;

				var LPosOffset = ViewModelL.Position;
				var RPosOffset = ViewModelR.Position;

				var LRotOffset = ViewModelL.Rotation;
				var RRotOffset = ViewModelR.Rotation;

				//To change these values just modify the original positions calculated in the _Ready() function

				//Take the values from _Ready and Limit the distance the gun can travel to left-right
				ViewModelL.Position = new Vector3(
					Mathf.Clamp(LPosOffset.X - (mouseEvent.Relative.X / sc) * GameManager.MouseSensitivity, ViewModelIdlePosL.X - 0.25f, ViewModelIdlePosL.X + 0.25f),
					Mathf.Clamp(LPosOffset.Y - (mouseEvent.Relative.Y / 50) * GameManager.MouseSensitivity, ViewModelIdlePosL.Y - 0.05f, ViewModelIdlePosL.Y + 0.05f),
					LPosOffset.Z
				);
				//Rotation
				ViewModelL.Rotation = new Vector3(
					Mathf.Clamp(LRotOffset.X - (mouseEvent.Relative.Y / sc) * GameManager.MouseSensitivity, ViewModelIdleRotL.X, ViewModelIdleRotL.X + 0.01f),
					Mathf.Clamp(LRotOffset.Y - (mouseEvent.Relative.X / 50) * GameManager.MouseSensitivity, ViewModelIdleRotL.Y - 0.25f, ViewModelIdleRotL.Y),
					LRotOffset.Z
				);

				//Take the values from _Ready and Limit the distance the gun can travel to left-right
				ViewModelR.Position = new Vector3(
					Mathf.Clamp(RPosOffset.X - (mouseEvent.Relative.X / sc) * GameManager.MouseSensitivity, ViewModelIdlePosR.X - 0.25f, ViewModelIdlePosR.X + 0.25f),
					Mathf.Clamp(RPosOffset.Y - (mouseEvent.Relative.Y / 50) * GameManager.MouseSensitivity, ViewModelIdlePosR.Y - 0.05f, ViewModelIdlePosR.Y + 0.05f),
					RPosOffset.Z
				);
				//Rotation
				ViewModelR.Rotation = new Vector3(
					Mathf.Clamp(RRotOffset.X - (mouseEvent.Relative.Y / sc) * GameManager.MouseSensitivity, ViewModelIdleRotR.X, ViewModelIdleRotR.X + 0.01f),
					Mathf.Clamp(RRotOffset.Y - (mouseEvent.Relative.X / 50) * GameManager.MouseSensitivity, ViewModelIdleRotR.Y - 0.25f, ViewModelIdleRotR.Y),
					RRotOffset.Z
				);

				//Do what do add our delta to the rotation
				Vector3 CameraRot = camera.RotationDegrees;

				CameraRot.X -= mouseEvent.Relative.Y * GameManager.MouseSensitivity;
				CameraRot.Y -= mouseEvent.Relative.X * GameManager.MouseSensitivity;

				//Dont go too far
				CameraRot.X = Mathf.Clamp(CameraRot.X, -60, 60);
				CameraRot.Y = Mathf.Wrap(CameraRot.Y, 0, 360);

				//Update our Camera's RotationDegrees
				camera.RotationDegrees = CameraRot;

			}
		}
	}
}
