/*
 * Runs one chicken: it ages through size stages on a timer, wanders near where it spawned, lays
 * eggs and dies after enough hits. _Ready picks random traits, looks up child nodes and applies
 * the starting stage, then holds back wandering until the next physics frame. Each physics tick
 * advances the lifetime, counts down the path-refresh counter, steps toward the next path point
 * and picks Walk or Idle. Death plays an animation whose finish lowers the shared entity count and
 * frees the node.
 */
using Godot;
using static Godot.GD;
using static Godot.Mathf;
using static GameManager;

public partial class chicken : CharacterBody3D
{

	#region Variables
	#region References to Respective Nodes
	private NavigationAgent3D NavAgent;
	private Vector3 spawnpos;
	private Node3D model;
	private AnimationPlayer Animation;
	#endregion
	#region AI Stuff
	private Vector3 nextLocale = Vector3.Zero;
	private Rid map;
	private bool ready;
	#endregion
	#region Logic Values
	const float WalkSpeed = 0.75f;
	/// <summary>
	/// Tick countdown: when it reaches zero, Wander reads the next path point again and resets it
	/// to 255, so after the first 50 ticks the path is refreshed about every 256 physics frames.
	/// </summary>
	private byte i = 50;
	private sbyte hp = 3;
	private bool dying;
	private bool cangrowbig;
	#endregion
	#region Universal Exports
	private PackedScene Egg;
	private float lifeTime;
	[Export] private byte lifeStage = 0;					// 0 = egg, 1 = baby, 2 = adult, 3 = giant, 4 = cocky
	public bool isFemale;                          // false for male, true for female
	private byte FertileCount = 5;                 // only for females, number of viable eggs

	#endregion
	[Export] private AudioStreamPlayer3D Chirp;
	[Export] private StandardMaterial3D matold;
	[Export] private StandardMaterial3D matyoung;
	private MeshInstance3D mesh;
	#endregion


    public override void _Ready() {
		// The integer RandRange includes both ends, so one chicken in ten may reach stages 3 and
		// 4.
		if (RandRange(0, 9) == 0) { // LOTTERY TIME EVERYBODY
			cangrowbig = true;
		}
		spawnpos = GlobalTransform.Origin;
		NavAgent = GetNode<NavigationAgent3D>("NavigationAgent3D");
		map = NavAgent.GetNavigationMap();
		model = GetNode<Node3D>("chickenV2");
		Animation = GetNode<AnimationPlayer>("chickenV2/AnimationPlayer");
		// Wander only runs once ReadyUp has set ready on the next physics frame; ReadyUp then
		// unsubscribes itself, so it runs just once.
		GetTree().PhysicsFrame += ReadyUp;
		Egg = ResourceLoader.Load<PackedScene>("uid://df78t57wq08c0");
		mesh = GetNode<MeshInstance3D>("chickenV2/Armature/Skeleton3D/Chicken");
		if (!isFemale)
			Chirp.PitchScale = (float)RandRange(0.85, 0.95); else
			Chirp.PitchScale = (float)RandRange(0.96, 1.1);

		setLifeStage(lifeStage);
    }
	private void ReadyUp() {
		GetTree().PhysicsFrame -= ReadyUp;
		ready = true;
	}
	#region On Damage
	public void takeDamage(Node source, int amount) {
		// The amount is not used: each hit removes one point, so three hits start the death
		// animation.
		hp--;
		if (hp <= 0) {
			dying = true;
			Animation.Play("Dying");
			Animation.AnimationFinished += CleanUp;
		} 
	}
	/// <summary>
	/// one-use event script for when the animation "dying" ends
	/// </summary>
    private void CleanUp(StringName animName) {
        if (animName == "Dying") {
			Entities.currententities--;
			QueueFree();
        }
		Animation.AnimationFinished -= CleanUp;
	}
	#endregion
    public override void _PhysicsProcess(double delta) {
		#region Through LifeTime
		// Time only counts up to 240 seconds. Stage 0 becomes 1 after 45 s and stage 1 becomes 2
		// between 75 and 90 s. Only chickens with cangrowbig go on to stage 3 after 90 s and stage
		// 4 after 180 s.
		if (lifeTime < 240) {
			lifeTime += (float)delta;
			if (lifeStage == 0 && lifeTime > 45) {
				setLifeStage(1);
			} else if (lifeStage == 1 && lifeTime > 75 && lifeTime < 90) {
				setLifeStage(2);
			} else if (lifeStage >= 2 && cangrowbig) {
				if (lifeStage == 2 && lifeTime > 90) {
					setLifeStage(3);
				} else if (lifeStage == 3 && lifeTime > 180) {
					setLifeStage(4);
				} 
			}
		}
        #endregion

        if (i > 0) { // navigation i only
			i--;
		}
		if (ready) {	// readyup
			Wander(delta);
        }
        if (!dying) {
			Animate();
        }

    }

	#region Life Stage
	/// <summary>
	/// 0 = egg, 1 = baby, 2 = adult, 3 = giant, 4 = cocky
	/// </summary>
	/// <param name="stage"></param>
	private void setLifeStage(byte stage) {
        lifeStage = stage;
        switch (stage) {
            case 0:
				// For example, a roll of 0.30 gives a female egg a scale of 0.24.
				float chickscale = (float)RandRange(0.20, 0.35);
				if (isFemale) {
					chickscale *= 0.8f; }
				mesh.SetSurfaceOverrideMaterial(0, matyoung);
				mesh.SetSurfaceOverrideMaterial(1, matyoung);
				Scale = Vector3.One * chickscale; 
				break;
			case 1:
				float growth = (float)RandRange(0.4, 0.65);
				if (isFemale) {
					growth *= 0.8f; 
				}
				Tween tween = GetTree().CreateTween();
				tween.TweenProperty(this, "scale", Vector3.One * growth, 10f);
				// Once the 10 second baby growth tween finishes, the mesh switches to the older
				// material.
				tween.Finished += ChangeColor;
				break;
			case 2:
				float growth2 = (float)RandRange(0.8, 1.15);
                if (isFemale) {
                    growth2 *= 0.9f;
                }
				GetTree().CreateTween().TweenProperty(this, "scale", Vector3.One * growth2, 20);
				break;
			case 3:
				Tween tween2 = GetTree().CreateTween();
				float growth3 = (float)RandRange(1.5, 3.5);
				if (isFemale) {
					growth3 *= 0.8f;
				}
				tween2.TweenProperty(this, "scale", Vector3.One * growth3, 30);
				Scale = Vector3.One;
				break;
			case 4:
				Tween tween3 = GetTree().CreateTween();
				float growth4 = (float)RandRange(3.0, 6.5);
                if (isFemale) {
                    growth4 *= 0.8f;
                }
				tween3.TweenProperty(this, "scale", Vector3.One * growth4, 60);
				Scale = Vector3.One;
				break;
		}
	}
	#endregion
	#region Animate
	/// <summary>
	/// animation
	/// </summary>
	private void Animate() {
		if (isMoving()) {
			Animation.Play("Walk");
		} else {
			Animation.Play("Idle");
		}
	}
	#endregion
	#region Navigation
	private void _on_target() {
		int goChirp = RandRange(0, 9);

        // Only females at stage 2 or above lay an egg, and only on a roll of 0. A roll of 5 just
        // chirps.
        if (goChirp == 0 && isFemale && lifeStage >= 2) {
			Chirp.Play();
			var egg = Egg.Instantiate<ChickenEgg>();
			egg.Position = this.GlobalPosition;
			// The first five eggs stay fertile. Every egg after that is marked unfertilized.
			if (FertileCount > 0) {
				if (debug) {
					PrintDebug("fertile eggs left: " + FertileCount);
				}
				FertileCount--;
			} else {
				egg.fertilized = false;
			}
			GetTree().CurrentScene.AddChild(egg);
		}
		if (goChirp == 5) {
			Chirp.Play();
		}
		var offset = new Vector3(
			(float)RandRange(-5, 5),
			0,
			(float)RandRange(-5, 5)
		);
		// Integer offsets from -5 to 5 on X and Z around the spawn point are snapped to the
		// closest point on the navigation map, so the chicken stays near where it started.
		NavAgent.TargetPosition = NavigationServer3D.MapGetClosestPoint(map, spawnpos + offset);
	}
	private void Wander(double delta) {
		var pos = this.Position;
		if (i <= 0) {
			Chirp.Play();
			var oldloc = nextLocale;
			nextLocale = NavAgent.GetNextPathPosition();
			// An unchanged next path position is taken to mean the current target is used up, so a
			// new one is chosen.
			if (nextLocale == oldloc) {
				_on_target();
			}
			i = 255;
		}
		var nextvec = (nextLocale - pos).Normalized() * WalkSpeed;
		Velocity = nextvec;
		MoveAndSlide();
		// Vector2(Z, X).Angle() gives the yaw that faces along the movement. A weight of delta*12
		// turns about a fifth of the way per frame at 60 fps.
		var look_direction = new Vector2(nextvec.Z, nextvec.X);
		Vector3 lerpto = model.Rotation;
		lerpto.Y = LerpAngle(lerpto.Y, look_direction.Angle(), (float)delta * 12.0f);
		model.Rotation = lerpto;
	}
	/// <summary>
	/// is the chicken moving? (bool)
	/// </summary>
	private bool isMoving() {
		// Walking at 0.75 on a diagonal gives about 0.53 per axis, which is still above the 0.25
		// threshold.
		if (System.Math.Abs(Velocity.X) > System.Math.Abs(0.25f) || System.Math.Abs(Velocity.Z) > System.Math.Abs(0.25f)) {
			return true;
		}
		return false;
    }



    #endregion
    private void ChangeColor() {
        mesh.SetSurfaceOverrideMaterial(0, matold);
        mesh.SetSurfaceOverrideMaterial(1, matold);

    }
}
