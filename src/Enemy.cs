/*
 * An enemy body that wanders around its spawn point, then chases and attacks a target. The physics
 * step picks a desired velocity toward the agent's next path point and hands it to the
 * NavigationAgent3D. The velocity handler then moves the body with that result. The shared `state`
 * field decides the behaviour. Aggro, damage or becomeHostile switch it to Aggressive, which
 * starts a retargeting loop. A raycast hit switches it to Attacking, and the end of an animation
 * applies the attack damage or carries out the death.
 */
using Godot;
using System;

public partial class Enemy : CharacterBody3D
{
	[Export]
	protected float speed = 3.0f;
	
	[Export]
	protected float wanderspeed = 0.5f;
	
	private NavigationAgent3D NavAgent;
	
	/// <summary>
	/// Half-width of the square around SpawnPos used for wander targets; 5 gives X and Z offsets
	/// between -5 and 5.
	/// </summary>
	[Export] private byte nradius = 5;
	
	protected States state; 
	
	public enum States {Aggressive,Wandering, Dead, Attacking}
	
	private Vector3 SpawnPos;
	
	protected AnimationPlayer Animatior;
	
	[Signal]
	public delegate void DiedEventHandler();
	
	protected bool playerinrange;
	
	[Export] public sbyte hp = 2;
	
	protected sbyte inithp;
	
	[Export] public bool animated = true;
	
	public Rid map;
	
	protected GameManager GM;
	
	
	
	public override void _Ready()
	{
		// Kept so a respawn can restore the starting health.
		inithp = hp;
		GM = GetNode<GameManager>("/root/GameManager");
		GD.Randomize();
		SpawnPos = GlobalTransform.Origin;
		//Getting the navigation Agent
		NavAgent = GetNode<NavigationAgent3D>("NavigationAgent3D");
		
		// Assigning it random destination at start
		Vector3 randompos = new Vector3((float)GD.RandRange(-nradius, nradius),0.0f,(float)GD.RandRange(-nradius,nradius));
		
		
		//defining the navigation map using `RIDs`
		map = NavAgent.GetNavigationMap();
		
		
		if (animated)
		{
			// setting up the animator 
			Animatior = GetNodeOrNull<AnimationPlayer>("AnimationPlayer");
			if (Animatior != null)
			{
				Animatior.AnimationFinished += Attack;
			}
		}
		
		
		// The first wander target is set after 3 seconds. The node may have left the tree by then,
		// hence the guard. MapGetClosestPoint snaps the random point onto the navigation mesh.
		GetTree().CreateTimer(3.0f, false).Timeout += () =>
		{
			if (!IsInsideTree()) return; 

			Vector3 randompos2 = new Vector3((float)GD.RandRange(-nradius, nradius),0.0f,(float)GD.RandRange(-nradius,nradius));
			Vector3 targetpointnav = NavigationServer3D.MapGetClosestPoint(NavAgent.GetNavigationMap(),SpawnPos+randompos2);
			
			NavAgent.TargetPosition = targetpointnav;
		};
		
		//Setting up the default state
		state = States.Wandering;		
	}
	
	public override void _PhysicsProcess(double delta)
	{
		// A dead enemy skips animation, steering and rotation.
		if (state == States.Dead)
		{
			return;
		}

		Animate();
		
		Vector3 from = GlobalTransform.Origin;		// Current pos
		Vector3 next = NavAgent.GetNextPathPosition();	// Navigation goal
		
		Vector3 newvelo; 
		
		if (state == States.Wandering)
		{
			newvelo = (next - from).Normalized() * wanderspeed; // Normilaze basically take the path, removes its length but keeps its direction 
			
		}
		else
		{
			newvelo = (next - from).Normalized() * speed; 
		}
		
		NavAgent.Velocity = newvelo; 
		// Swapping Z and X makes Angle() return atan2(x, z), which is the yaw that faces the
		// movement direction; moving along +X gives π/2.
		Vector2 newvec = new Vector2(newvelo.Z, newvelo.X); // the direction changed to radians or DEGREE if we need it 
		Vector3 rot = Rotation; 
		
		
		
		// The weight delta*12 turns about 20% of the remaining angle per frame at 60 fps.
		rot.Y = Mathf.LerpAngle(rot.Y, newvec.Angle(), (float)delta*12);
		Rotation = rot; 
		
		
		// target no longer valid
		
		if (state == States.Aggressive && !GodotObject.IsInstanceValid(target))
		{
			state = States.Wandering; 

		}
		
		
		
		// Switching to Attacking stops Animate from replacing the Jump animation before it
		// finishes.
		if (state == States.Aggressive && GodotObject.IsInstanceValid(ray) && ray.IsColliding())
		{
			if (ray.GetCollider() as Node3D != null)
			{
				if (ray.GetCollider().HasMethod("takeDamage"))
				{
					
					attackAnim();
					state = States.Attacking; 
				}
			}
		}
	}
	
	public void becomeHostile()
	{
		state = States.Aggressive;
		// If no node is in the Player group, target is null. UpdateTarget then does nothing, and
		// the next physics step falls back to Wandering.
		target = GetTree().GetFirstNodeInGroup("Player") as Node3D;
		UpdateTarget();
	}
	
	
	protected Node3D target; 
	protected SceneTreeTimer UpdateTimer; 
	/// <summary>
	/// Re-arms itself every 0.5 s while the enemy is Aggressive and the target is valid. The chain
	/// ends when either condition fails.
	/// </summary>
	public void UpdateTarget()
	{
		if (state == States.Aggressive && GodotObject.IsInstanceValid(target))
		{
			NavAgent.TargetPosition = target.GlobalPosition;
			
			UpdateTimer = GetTree().CreateTimer(0.5f);
			UpdateTimer.Timeout += UpdateTarget;
		}
	}
	
	
	/// <summary>
	/// The state is checked only before the 3 second wait.
	/// </summary>
	protected virtual async void _on_target_reached()
	{
		
		if (state == States.Wandering)
		{
			await ToSignal(GetTree().CreateTimer(3.0), SceneTreeTimer.SignalName.Timeout);
			Vector3 randompos2 = new Vector3((float)GD.RandRange(-nradius, nradius), 0.0f, (float)GD.RandRange(-nradius, nradius));

			Vector3 targetpointnav = NavigationServer3D.MapGetClosestPoint(NavAgent.GetNavigationMap(), SpawnPos + randompos2);
			NavAgent.TargetPosition = targetpointnav;
		}
		
	}
	
	private void _on_navigation_finished()
	{
		_on_target_reached();
	}
	
	private void _on_velocity_computed(Vector3 safe) 
	{
		// MoveToward changes the velocity by at most 0.25 per callback, smoothing acceleration.
		Velocity = Velocity.MoveToward(safe, 0.25f);
		if (state != States.Dead)
		{
			MoveAndSlide();
		}
		
		for (int i = 0; i < GetSlideCollisionCount(); i++) 
		{
			KinematicCollision3D col = GetSlideCollision(i);
			if (col.GetCollider(0) is RigidBody3D)
			{
				((RigidBody3D)col.GetCollider(0)).ApplyCentralImpulse(-col.GetNormal(0)*(10.0f*Math.Abs((Velocity.X+Velocity.Z)/2.0f)));
			}
		}
	}
	
	
	protected void NavigateTo(Vector3 where)
	{
		Vector3 targetpointnav = NavigationServer3D.MapGetClosestPoint(NavAgent.GetNavigationMap(),where);
		GD.Print("Going to "+targetpointnav.ToString());
		
		NavAgent.TargetPosition = targetpointnav;
		
	}
	
	private void _on_aggro_area_body_entered(Node3D Body)
	{
		// A TargetDesiredDistance of 2 makes the agent stop about 2 units from the target instead
		// of walking into it.
		if (Body is player  || Body is DialogNPC)
		{
			target = Body;
			state = States.Aggressive;
			NavAgent.TargetDesiredDistance = 2.0f;
			
			UpdateTimer = GetTree().CreateTimer(0.5f);
			UpdateTimer.Timeout += UpdateTarget;
		}
	}
	
	
	[Export]
	protected RayCast3D ray;
	
	//enemy animation options


	public virtual void Animate()
	{	
		// During Attacking the current animation is left playing. Otherwise the enemy runs while
		// moving with hp above zero, and sits in every other case.
		if (state != States.Attacking && Animatior != null)
	
		{if (Velocity != Vector3.Zero && hp > 0)
			{
				Animatior.Play("Running");
				
			}		
		
		else
		{
					Animatior.Play("Sitting_000");
		}}	
	}
	
	public virtual void deathAnim()
	{
		Animatior?.Play("Dying_000");
	}
	
	public virtual void attackAnim()
	{
		Animatior?.Play("Jump");
	}
	
	/// <summary>
	/// Runs when any animation finishes. Damage lands on whatever the ray hits at the end of the
	/// Jump, not at its start.
	/// </summary>
	public virtual void Attack(StringName animName )
	{
		
		if (animName == "Jump")
		{
			
			if (ray.IsColliding())
			{
				GodotObject obj = ray.GetCollider();
				if (obj.HasMethod("takeDamage")) 
				{
						obj.Call("takeDamage", this, 1);
				}
			
			} 
			
			state = States.Aggressive; 
			 
			UpdateTarget();
			
		}
		
		if (animName == "Dying_000")
		{
			Death();
		}
	}
	
	[Export] bool respawn = false; 
	
	
	protected void Death()
	{
		// The enemy is parked far away and stays Dead until the 5 second timer restores its
		// position, hp and wandering.
		if (respawn)
		{
			// RESPAWNING system 
			
			GlobalPosition = new Vector3(9999f, 9999f, 9999f);

			GetTree().CreateTimer(5f).Timeout += () => 
			{
				GlobalPosition = SpawnPos;
				hp = inithp; 
				
				state = States.Wandering;
				
				_on_target_reached();
			};
			return; 
		}
		
		QueueFree();
	}
	
	public void takeDamage(Node3D source, int amount) 
	{
		// A source is adopted as target only when no valid target exists, so an existing chase is
		// kept.
		if (!GodotObject.IsInstanceValid(target))
		{
			target = source;
			NavAgent.TargetDesiredDistance = 2.0f;
			state = States.Aggressive;
			UpdateTarget();
		}
		
		hp -= (sbyte)amount;
		
		// The Dead check lets Died be emitted only once, even if hits continue after death.
		if (hp <= 0 && state != States.Dead)
		{
			EmitSignal(SignalName.Died); 
			deathAnim();
			state = States.Dead; 
		}
	}
	
}
