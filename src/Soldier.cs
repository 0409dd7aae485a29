/*
 * A team-colored soldier walks a navigation path toward a target node. It stops in front of
 * whatever its forward ray hits, and punches when that is an enemy soldier or a player on the
 * opposing team. After its death animation it respawns. _Ready starts a self-renewing timer that
 * refreshes the navigation target, _PhysicsProcess hands a desired velocity to the
 * NavigationAgent3D, and the safe-velocity handler moves the body. Damage lands only when the
 * punch animation finishes, so soldiers with animated off never deal damage or respawn.
 */
using Godot;
using Godot.Collections;

public partial class Soldier : CharacterBody3D
{
	[Export]
	protected float speed = 3f;
	protected NavigationAgent3D NavAgent;
	private bool done = false;
	protected Vector3 SpawnPos;
	protected AnimationPlayer Animatior;
	[Export]
	public sbyte hp = 3;
	protected bool dead = false;
	[Export]
	public bool animated = true;
	public Rid map;
	protected GameManager GM;
	protected RayCast3D Raycast;
	protected Soldier hostile;
	public Node3D target;
	protected SoldierTeams parent;
	protected player playa;
	[Export]
	public bool redteam = false;
	[Export]
	private MeshInstance3D mesh;
	private Vector3 nextLocale;
	private float updatems = 0f;
	private AudioStreamPlayer3D hurt, attack, die;
	[Signal]
	public delegate void DiedEventHandler();
	private bool inrange;
	public int navigateinterval = 1;
	public override void _Ready()
    {
		parent = GetParent() as SoldierTeams;
		Raycast = GetNode<RayCast3D>("RootNode/RayCast3D");
		GM = GetNode<GameManager>("/root/GameManager");
		GD.Randomize();
		// The override material is duplicated so that setting albedo recolors only this soldier,
		// not every soldier sharing the resource.
		ShaderMaterial ShaderM = mesh.GetSurfaceOverrideMaterial(0).Duplicate() as ShaderMaterial;
		if (redteam)
        {
			ShaderM.SetShaderParameter("albedo", Colors.Red);
        } else
        {
			ShaderM.SetShaderParameter("albedo", Colors.Blue);
		}
		mesh.SetSurfaceOverrideMaterial(0, ShaderM);
		SpawnPos = GlobalTransform.Origin;
		NavAgent = GetNode<NavigationAgent3D>("NavigationAgent3D");
		map = NavAgent.GetNavigationMap();
		if (animated)
		{
			Animatior = GetNode<AnimationPlayer>("RootNode/AnimationPlayer");
			Animatior.AnimationFinished += Attack;
		}
		// The timer fires once; UpdateTarget re-arms it on each timeout, which gives a refresh
		// every navigateinterval seconds.
		GetTree().CreateTimer(navigateinterval).Timeout += UpdateTarget;
		hurt = GetNodeOrNull<AudioStreamPlayer3D>("hurt");
		attack = GetNodeOrNull<AudioStreamPlayer3D>("attack");
		die = GetNodeOrNull<AudioStreamPlayer3D>("die");
	}

	public override void _PhysicsProcess(double delta)
    {
        if (!dead)
        {
			if (animated) 
			{ 
				Animate();
			}
			Vector3 position = GlobalTransform.Origin;
			// The next path point is resampled only every 0.2 seconds, and the soldier steers
			// toward the cached point in between.
			if (updatems <= 0)
            {
				nextLocale = NavAgent.GetNextPathPosition();
				updatems = 0.2f;
			} else
			{
				updatems -= (float)delta;
			}
			
			Vector3 velocity = (nextLocale - position).Normalized() * speed;
			// Swapping Z and X makes Angle() return atan2(X, Z), the yaw facing the movement
			// direction; for example, velocity (1,0,0) becomes (0,1) with an angle of PI/2.
			Vector2 ndvelocity = new Vector2(velocity.Z, velocity.X);
			var rotation = Rotation;
			rotation.Y = Mathf.LerpAngle(rotation.Y, ndvelocity.Angle(), (float)delta * 12);
			Rotation = rotation;
			if (Raycast.IsColliding())
			{
				Variant col = Raycast.GetCollider();
				if (col.Obj is Soldier)
				{
					inrange = true;
					velocity = Vector3.Zero;
					hostile = col.Obj as Soldier;
					// A same-team hit clears hostile, so the soldier halts behind an ally without
					// attacking it.
					if (redteam)
                    {
						if (hostile.redteam)
                        {
							hostile = null;
                        }
                    }
                    else
                    {
						if (!hostile.redteam)
						{
							hostile = null;
						}
					}
					if (hostile != null)
					{
						attackAnim();
					}

				}
				else if (col.Obj is player)
				{
					if (redteam && parent.DoesBlueTeamHavePlayer())
                    {
						inrange = true;
                    } else if (!redteam && parent.DoesRedTeamHavePlayer())
                    {
						inrange = true;
                    }
					// A player blocks movement whatever its team, but inrange and the punch apply
					// only when the opposing team holds the player.
					velocity = Vector3.Zero;
					playa = col.Obj as player;
					if (redteam && parent.DoesBlueTeamHavePlayer())
					{
						attackAnim();
					}
					else if (!redteam && parent.DoesRedTeamHavePlayer())
					{
						attackAnim();
					}
				}
			} else
            {
				hostile = null;
				playa = null;
				inrange = false;
            }

			// hp is an sbyte lowered once per hit, so it can pass below zero; the check runs each
			// frame until dead is set.
			if (hp <= 0)
            {
				die?.Play();
				velocity = Vector3.Zero;
				deathAnim();
				dead = true;
				// The opposing team is credited with a point only once a player has joined a team.
				if (parent.playerjoinedteam)
				{
					if (redteam)
					{
						parent.bscore++;
					} else
                    {
						parent.rscore++;
					}
				}
				EmitSignal(SignalName.Died);
			}
			NavAgent.Velocity = velocity;
		}
	}
	
	public void UpdateTarget()
    {
		if (target != null)
		{
			NavAgent.TargetPosition = target.Position;
		}
		GetTree().CreateTimer(navigateinterval).Timeout += UpdateTarget;
	}

	private void _on_target_reached()
    {
        if (!done)
        {
			done = true;    
		}
    }


	private void _on_velocity_computed(Vector3 safe)
    {
		// Moving at most 0.25 toward the safe velocity per callback smooths acceleration and
		// turning.
		Velocity = Velocity.MoveToward(safe, 0.25f);
		MoveAndSlide();
    }

	public virtual void Animate()
    {
		// While inrange is set, the animation is left alone so a running punch is not cut off.
		if (Velocity != Vector3.Zero && hp > 0 && !inrange)
		{
			Animatior.Play("A_trot");
		} else if (!inrange)
		{
			Animatior.Play("A_idle");
		}
    }

	public virtual void deathAnim()
    {
		Animatior?.Play("C_Sleep");
	}

	public virtual void attackAnim()
    {
		Animatior?.Play("A_punch_R");
	}

	public virtual void Attack(StringName animName)
    {
        // Damage is applied at the end of the punch; an enemy soldier takes priority over the
        // player.
        if (animName == "A_punch_R")
        {
            if (hostile != null)
            {
                attack?.Play();
                hostile.takeDamage(this, 1);
            } else if (playa != null)
            {
                playa.takeDamage(this, 1);
            }

        }
        // The end of the death animation restores 3 hp and teleports the soldier to the spawn
        // point captured in _Ready, which revives it.
        if (animName == "C_Sleep")
        {
            hp = 3;
			GlobalPosition = SpawnPos;
            dead = false;
        }
    }

    public void takeDamage(Node source, int amount)
    {
        // Only a red missile hitting a red soldier is ignored; any other hit costs exactly one hp,
        // whatever amount says.
        if (source is MCMissile mis)
        {
			if (mis.redteam && redteam)
            {
				return;
            }
        }
        if (hurt != null)
        {
            hurt.Play();
        }
        hp--;
    }
}
