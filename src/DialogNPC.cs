/*
 * An NPC body that wanders around its spawn point, follows a node, flees from what hurt it, or
 * chases the nearest member of a hostile group, steering by a NavigationAgent3D. The State value
 * decides every branch: _PhysicsProcess calls Wander each tick, Wander reads the next path point
 * and calls _on_target when that point stops changing, and _on_target picks a destination for the
 * current state. _on_vel eases Velocity toward a given safe velocity and moves the body.
 * Interaction shows a DialogBox on the UI layer, forwards its trigger signals, and restores the
 * earlier state a second after it ends. Damage plays a scream, may switch to fleeing, and at zero
 * hp fades the mesh before freeing the node or parking it and respawning it.
 */
using Godot;
using System;

public partial class DialogNPC : CharacterBody3D
{
	/// <summary>
	/// Death is emitted by DoDeath before any fade starts; the three dialog signals are re-emitted
	/// from the current DialogBox's own signals.
	/// </summary>
	[Signal] public delegate void DeathEventHandler();
	[Signal] public delegate void DialogTriggerEventHandler();
	[Signal] public delegate void DialogTrigger2EventHandler();
	[Signal] public delegate void DialogTrigger3EventHandler();

	[Export] private bool wander = false;
	[Export] public string dialogKey = string.Empty;
	[Export] private byte dialogtouse = 0;
	[Export] public bool useModel = false;
	private player Player;
	private CanvasLayer canvasLayer;
	private DialogBox sDialog;
	[Export] private Node3D model;

	[Export] public float speed = 0.5f;
    /// <summary>
    /// takeDamage lowers this by one per call; inithp keeps the starting value for RespawnNPC.
    /// </summary>
    [Export] public sbyte hp = 3;
	protected sbyte inithp;

	[Export] public bool canDie = true;
	[Export] private MeshInstance3D mesh;

	private const int WanderDistance = 20; // distance in one 'dimension' NPCs will want to stay away from spawn
    
	protected NavigationAgent3D NavAgent;
	protected Vector3 SpawnPos;
	private bool ready = false;
	/// <summary>
	/// Tick countdown: Wander fetches a new path point only when it is zero or below, so it paces
	/// how often the path is re-read.
	/// </summary>
	private sbyte i = 0;
	/// <summary>
	/// Last path point fetched; Wander compares it to the previous fetch to decide the NPC has
	/// arrived.
	/// </summary>
	private Vector3 nextLocale = Vector3.Zero;

	//used for navigation
	public Rid map;

	[Export] public bool follow = false;
	[Export] protected Node3D NodeToFollow;

	protected AudioManager AudioM;
	protected AudioStreamPlayer3D AudioP;
	[Export] public State state = State.Default;
	protected State initstate;
	[Export] public string HostileToGroup;
	[Export] protected RayCast3D raycast;
	[Export] protected int fleedistance = 400;
	protected Node3D target;
	[Export] protected bool respawn = false; //should npc respawn after dying?

	[Export] public bool silent = false; //if set to true, mute npc audioplayer stream

	/// <summary>
	/// Saved by NpcInteract and put back by SETTOPRETALK.
	/// </summary>
	private State pretalkstate = State.Default;
	protected Material initmat;

	public enum State
	{
		Talking,
		Dead,
		Default, //wander state, ignores Hostile group, items will be ignored
		Hostile, //acquire target node, move towards it while checking raycast collision
		Attacking,
		Fleeing //move away a set distance from the target node
	}

	public override void _Ready()
	{
		// Captured before anything can change them, so RespawnNPC restores the exported starting
		// values.
		inithp = hp;
		initstate = state;
		AudioM = GetNode<AudioManager>("/root/AudioManager");
		if (IsInsideTree())
		{
			SpawnPos = GlobalTransform.Origin; //spawn pos for wandering
		}
		NavAgent = GetNode<NavigationAgent3D>("NavigationAgent3D");
        map = NavAgent.GetNavigationMap();

		// The box is built now but only added to the tree on interaction; DoneTalking builds a
		// fresh one with the same four connections for the next talk.
		PackedScene sceneDialog = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste"); //Default dialog box for interacting
		sDialog = sceneDialog.Instantiate<DialogBox>();
		sDialog.DialogTrigger += EmitS_DialogTrigger;
		sDialog.DialogTrigger2 += EmitS_DialogTrigger2;
		sDialog.DialogTrigger3 += EmitS_DialogTrigger3;
		sDialog.SwapKey += EmitS_SwapKey;

		AudioP = GetNode<AudioStreamPlayer3D>("AudioStreamPlayer3D");
		
		// With recursive false this only finds a direct child of the current scene; otherwise the
		// cast leaves canvasLayer null.
		canvasLayer = GetTree().CurrentScene.FindChild("UserInterface", false, true) as CanvasLayer;
		Player = (player)GetTree().GetFirstNodeInGroup("Player");

		// Only moving NPCs wait for a navigation map change; init unsubscribes itself after the
		// first one.
		if (wander == true || follow == true)
		{
			NavigationServer3D.MapChanged += init;
		}
		
		if (model == null && useModel == true)
		{
			model = GetNode<Node3D>("Model");
		}
		if (IsInsideTree())
		{
		// Sets ready after one second even if no map change arrives, so _on_target can start
		// picking targets.
		GetTree().CreateTimer(1, true).Timeout += ToggleNavReady;
		}
	}

	private void init(Rid map)
	{
		ready = true;
		// Snaps the first target to the nearest navmesh point so the agent starts with a reachable
		// goal.
		NavAgent.TargetPosition = NavigationServer3D.MapGetClosestPoint(map, this.Position);
		NavigationServer3D.MapChanged -= init;
	}


	public void SetNewSpawnPos(Vector3 newPos)
	{
		SpawnPos = newPos;
	}
	public override void _PhysicsProcess(double delta)
	{
		// Hidden NPCs skip physics unless they wander.
		if (!Visible && wander == false)
		{
			return;
		}
		if (!Engine.IsEditorHint())
		{
			// Fleeing and Hostile NPCs move even when wander and follow are both false.
			if (wander == true || follow == true || state == State.Fleeing || state == State.Hostile)
			{
				Wander(delta);
				if (i > 0) { i--; }
				
				
			}
			else { Velocity = Vector3.Zero; }
			if (state == State.Hostile)
			{
                // Keeping the countdown at zero makes Wander re-read the path every tick while
                // hostile.
                i = 0;
				// Attack runs only when the ray hits the current target; here Attack is an empty
				// hook for subclasses.
				if (IsInstanceValid(raycast) && raycast.IsColliding() && raycast.GetCollider() == target)
				{
					Attack();
				}
			}
			else if (state == State.Attacking)
			{
				if (!IsInstanceValid(target)) { return; }
                float distance = Position.DistanceSquaredTo(target.Position);
				// The threshold is a squared distance of 3, so the NPC turns to face a target
				// within about 1.73 units.
				if (4.5f - 1.5f > distance)//collision distance and attack distance, something wonky with 'distancesquared' but it works for now
				{
				Transform3D targettransform = GlobalTransform.LookingAt(new Vector3(target.GlobalPosition.X, GlobalPosition.Y, target.GlobalPosition.Z), Vector3.Up);
				// A 0.25 slerp each tick closes a quarter of the remaining turn per frame.
				Quaternion = Quaternion.Slerp(targettransform.Basis.GetRotationQuaternion(), .25f); //rotate to look at target
				}
			}
		}
    }
	
	private void NpcInteract()
	{
		if (!Visible) { return; }
		// No dialog while already talking or attacking, or when no key is set.
		if (state != State.Talking && state != State.Attacking && dialogKey != String.Empty)
		{
			if (IsInstanceValid(sDialog))
			{
				sDialog.key = dialogKey;
				sDialog.Done += DoneTalking;
				canvasLayer.AddChild(sDialog);
				if (useModel)
				{
					Transform3D targettransform = GlobalTransform.LookingAt(new Vector3(Player.GlobalPosition.X, GlobalPosition.Y, Player.GlobalPosition.Z), Vector3.Up); //look at the player

                    var tween001 = GetTree().CreateTween();
                    tween001.TweenProperty(this, "quaternion", targettransform.Basis.GetRotationQuaternion(), 0.5); //its better if the npc doesnt face a ledge or something and start falling
                }
				// Setting Talking makes Wander zero the agent velocity and _on_vel skip
				// MoveAndSlide, so the NPC stands still during the talk.
				pretalkstate = state;
                state = State.Talking; // so Wander() stops moving the npc
            }
		}
	}
	protected void DoneTalking()
	{
		sDialog = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste").Instantiate<DialogBox>();
		sDialog.DialogTrigger += EmitS_DialogTrigger;
		sDialog.DialogTrigger2 += EmitS_DialogTrigger2;
		sDialog.DialogTrigger3 += EmitS_DialogTrigger3;
		sDialog.SwapKey += EmitS_SwapKey;

		// State stays Talking for one more second, so the NPC cannot be re-engaged the instant a
		// dialog closes.
		GetTree().CreateTimer(1, true).Timeout += SETTOPRETALK;
    }
	protected virtual void Attack()
	{

    }

	public void GoHostile(float speedmultiplier = 1.0f) //fully hostile npc
	{
		state = State.Hostile;
		// The multiplier compounds: two calls with 1.5 leave speed at 2.25 times its start.
		speed *= speedmultiplier;
        NavAgent.TargetDesiredDistance = 0.55f; //+0.5
        NavAgent.PathDesiredDistance = 0.55f;
		// With no target yet, _on_target's Hostile branch itself calls GetHostileTarget; once a
		// target exists it starts a half-second retarget loop.
		this._on_target();
		GetHostileTarget();
    }
	protected virtual void HostleAreaEnter(Node3D body)
	{
		if (body.IsInGroup(HostileToGroup))
		{
            state = State.Hostile;
            GoHostile();
        }
	}
	public void ReplaceKey(string newKey)
	{
		dialogKey = newKey;
	}

	private void EmitS_DialogTrigger() => EmitSignal(SignalName.DialogTrigger);
	private void EmitS_DialogTrigger2() => EmitSignal(SignalName.DialogTrigger2);
	private void EmitS_DialogTrigger3() => EmitSignal(SignalName.DialogTrigger3);
	/// <summary>
	/// The box can swap the key, so the next interaction opens a different dialog.
	/// </summary>
	private void EmitS_SwapKey(string newKey) => ReplaceKey(newKey);
	private void ToggleNavReady() => ready = true;
	private void SETTOPRETALK() => state = pretalkstate;
	private void FreeAfterFade() => QueueFree();

	/// <summary>
	/// Default reaction is fleeing from the damage source; subclasses can override.
	/// </summary>
	protected virtual void damageReaction(Node3D source)
	{
        state = State.Fleeing;
        NodeToFollow = source;
    }

    public virtual void takeDamage(Node3D source, int amount)
    {
        if (canDie == true)
        {
            hp--;
		// RandRange is inclusive, so 0 or 1 picks one of two screams; the stream is assigned even
		// when silent.
		switch (GD.RandRange(0, 1))
		{
			case 0:
				AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream1);
				if (!silent)
				{
                    AudioP.Play();
                }
				break;
                case 1:
				AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream2);
                if (!silent)
                {
                    AudioP.Play();
                }
				break;
		}
        // Only NPCs in Default react; hostile or fleeing ones keep their behaviour.
        if (state == State.Default)
        {
			damageReaction(source);
        }
        // The Dead check keeps a second hit at zero hp from dying again.
        if (hp <= 0 && state != State.Dead)
        {
            DoDeath();
        }
        }
    }

    protected virtual void DoDeath()
    {
        if (state == State.Dead) { return; } //if dead, end any extra process, something called damage after hp was zero and was moved somewhere else
        state = State.Dead;

		EmitSignal(SignalName.Death); //used used by encounter manager
		
        if (useModel) //model mesh clip dissapear
        {
            StandardMaterial3D mat;
            // The surface override is preferred, else the active material; both are cast to
            // StandardMaterial3D.
            var surfaceOverrideMaterial = mesh.GetSurfaceOverrideMaterial(0);
            if (surfaceOverrideMaterial != null)
            {
                mat = surfaceOverrideMaterial as StandardMaterial3D;
            }
            else
            {
                mat = mesh.GetActiveMaterial(0) as StandardMaterial3D;
            }
            initmat = mat;
            // initmat keeps the original for PrepareRespawn while the fade runs on this copy.
            mat = mat.Duplicate() as StandardMaterial3D;

			// Inclusive range 0..2 picks one of three death screams.
			switch (GD.RandRange(0, 2))
			{
				case 0:
					AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream3);
                    if (!silent)
                    {
                        AudioP.Play();
                    }
                    break;
				case 1:
					AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream4);
                    if (!silent)
                    {
                        AudioP.Play();
                    }
                    break;
				case 2:
					AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream5);
                    if (!silent)
                    {
                        AudioP.Play();
                    }
                    break;
			}
			
            // Alpha hash transparency lets the albedo alpha tween actually hide the mesh.
            mat.Transparency = BaseMaterial3D.TransparencyEnum.AlphaHash; //little more experimental extra
            var tween = GetTree().CreateTween();
            tween.TweenProperty(mat, "albedo_color", new Color(mat.AlbedoColor.R, mat.AlbedoColor.G, mat.AlbedoColor.B, 0), 1.5); //set material alpha to zero over 1.5 seconds
            mesh.SetSurfaceOverrideMaterial(0, mat);
            if (respawn == false)
            {
                tween.Finished += FreeAfterFade;
            }
            else
            {
                tween.Finished += PrepareRespawn;
            }
        }
        else
        {
            // Without a model the node is freed at once, with no fade or death scream.
            QueueFree();
        }
	}

	private void PrepareRespawn()
	{
		// Parks the NPC out of play; _on_target skips targets whose Y is exactly 9999, so hunters
		// stop chasing it.
		GlobalPosition = new Vector3(9999f, 9999f, 9999f);
		mesh.SetSurfaceOverrideMaterial(0, initmat);
		GetTree().CreateTimer(5, true).Timeout += delegate() { RespawnNPC(); }; //respawn npc after 5 seconds
	}
	private void RespawnNPC()
	{
		// Material was already restored in PrepareRespawn; this restores position, state and hp.
		GlobalPosition = SpawnPos;
		state = initstate;
		hp = inithp;
	}
    private void Wander(double delta)
	{
		// Talking, Dead and Attacking fall to the else branch and zero the agent velocity.
		if (state == State.Default || state == State.Hostile || state == State.Fleeing)
		{
			Vector3 InitPos = GlobalTransform.Origin; //global position
			Vector3 prevloaction;
			if (i <= 0)
			{
				prevloaction = nextLocale;
				if (!NavAgent.IsNavigationFinished())
				{
					nextLocale = NavAgent.GetNextPathPosition();
				}
				if (nextLocale == prevloaction)//NavAgent.IsNavigationFinished == not working for me, sometimes just spins?, sometimes goes places it shouldnt, the order of operations fixed most of that
				{
					_on_target();
				}
				if (wander == true && state == State.Default)
				{
					// During the countdown the NPC keeps heading for the same nextLocale.
					i = 120; // (1 tick = 1 frame) wait 2 seconds
				}
			}
			// Once the NPC sits on the point the difference is zero and so is the velocity.
			Vector3 newVelocity = (nextLocale - InitPos).Normalized() * speed;
			// Only the agent velocity is set here; Velocity itself changes in _on_vel.
			NavAgent.Velocity = newVelocity;
			if (useModel)
			{
				Animate();
				var euler = Rotation;
				// Built so Angle gives the yaw of travel: Velocity (0,0,-1) gives (1,0), angle 0,
				// facing -Z.
				var vel2D = new Vector2(-Velocity.Z, -Velocity.X);
				// At 60 ticks a second the factor is 0.2, so yaw closes a fifth of the gap per
				// tick.
				euler.Y = Mathf.LerpAngle(euler.Y, vel2D.Angle(), (float)delta * 12);
				// Rotating only while moving stops the NPC from spinning toward tiny velocities as
				// it stops.
				if (isMoving())
				{
					Rotation = euler; 
				}


				if (state == State.Hostile)
				{
					if (!IsInstanceValid(target)) { return; }
                    float distance = Position.DistanceSquaredTo(target.Position);
                    // Squared threshold 1.4, about 1.18 units; closer targets are faced directly.
                    if (2 - 0.6f > distance)//collision distance and attack distance, something wonky with 'distancesquared' so we using the same range for now
					{
						Transform3D targettransform = GlobalTransform.LookingAt(new Vector3(target.GlobalPosition.X, GlobalPosition.Y, target.GlobalPosition.Z), Vector3.Up);
						Quaternion = Quaternion.Slerp(targettransform.Basis.GetRotationQuaternion(), .25f); //rotate to look at target
                    }
					else
					{
						Rotation = euler; // nothing to do
					}
				}
			}
		}
		else
		{
			NavAgent.Velocity = Vector3.Zero;
		} 
	}

	protected void _on_target()
	{
		// Nothing is targeted until ready is set by init or the one-second timer.
		if (!ready || !IsInstanceValid(this)) { return; }
		if (state == State.Default)
		{
			if (wander == true)
			{
				// Integer offsets from -20 to 20 on X and Z, a 40-unit square around SpawnPos.
				Vector3 TargetOffset = new Vector3(GD.RandRange(-WanderDistance, WanderDistance), 0, GD.RandRange(-WanderDistance, WanderDistance));
				NavAgent.TargetPosition = NavigationServer3D.MapGetClosestPoint(NavAgent.GetNavigationMap(), SpawnPos + TargetOffset);
				return;
			}
			// Non-wandering Default NPCs head to NodeToFollow's position at the moment this runs.
			if (IsInstanceValid(NodeToFollow))
			{
				NavAgent.TargetPosition = NodeToFollow.GlobalPosition;
			}
		}
		else if (state == State.Hostile || state == State.Attacking)
		{
			if (IsInstanceValid(target))
			{
                if (target.GlobalPosition.Y != 9999)
                {
                    NavAgent.TargetPosition = target.GlobalPosition;
                }
                // Reschedules itself while the target is valid; the loop stops when the target
                // vanishes or the state leaves Hostile and Attacking.
                GetTree().CreateTimer(.5, true).Timeout += _on_target; //move towards target every 0.5 seconds
			}
			else
			{
				if (GetTree().GetNodeCountInGroup(HostileToGroup) > 0)
				{
					GetHostileTarget();
				}
			}
        }
        else if (state == State.Fleeing) 
		{
			if (IsInstanceValid(NodeToFollow))
			{
                // Squared 400 is 20 units; inside that the NPC heads 5 units straight away from
                // the source, beyond it the last target stands.
                if (GlobalPosition.DistanceSquaredTo(NodeToFollow.GlobalPosition) < 400)
                {
                    //do fleeing
                    NavAgent.TargetPosition = Position + -(Position.DirectionTo(NodeToFollow.GlobalPosition)) * 5;
                }
			}
			else
			{
				// With the source gone the NPC calms back to Default.
				state = State.Default;
			}
		}
	}

	protected void GetHostileTarget()
	{
		if (IsInstanceValid(this))
		{
            Godot.Collections.Array<Node> nodes = GetTree().GetNodesInGroup(HostileToGroup);
            if (nodes.Count > 0)
            {
                // previousMin carries the previous minimum and minDistance the new one, so closest only moves to a
                // strictly nearer node; for squared distances 10, 4 and 7 it ends on the second
                // node, and a tie keeps the earlier one.
                float previousMin = 9999999f;
                float minDistance = 9999999f;
                Node3D closest = null;
                foreach (Node3D node in nodes)
                {
                    // Nodes outside the tree are skipped; if all are, target ends null.
                    if (node.IsInsideTree())
                    {
                        previousMin = minDistance;
                        minDistance = Math.Min((GlobalPosition).DistanceSquaredTo(node.GlobalPosition), previousMin);
                        if (previousMin > minDistance)
                        {
                            closest = node;
                        }
                    }
                }
                target = closest;
            }
			else
			{
				target = null;
				return;
			}
            // Repeats every two seconds until the group is empty, where the else returns before
            // scheduling.
            GetTree().CreateTimer(2, true).Timeout += GetHostileTarget; // re-run function every 2 seconds
        }
	}

	
	protected void NavigateTo(Vector3 where)
	{
		// Snaps the requested point onto the navmesh so the agent gets a reachable goal.
		NavAgent.TargetPosition = NavigationServer3D.MapGetClosestPoint(NavAgent.GetNavigationMap(), where);
	}
    
	/// <summary>
	/// Hook for subclasses, called from Wander every tick when useModel is set.
	/// </summary>
	protected virtual void Animate()
	{
	}

	private void _on_vel(Vector3 safe)
	{
		// Steps at most 0.25 per call: from rest to a safe velocity of (1,0,0) takes four calls.
		Velocity = Velocity.MoveToward(safe, 0.25f); //move velocity to our new intended safe velocity away from walls with no navmesh
		if (state != State.Talking)
		{
			MoveAndSlide();
		}
	}

	private static float RandPoint(float a, float b, float c)
	{
		// Example a=0, b=1, c=3 with draws 0.25 and 0.5: sqrt gives 0.5, inner term 1+0.5*2=2,
		// result 1.
		return (float)(a + Math.Sqrt(GD.Randf()) * (-a + b + GD.Randf() * (c - b)));
	}
	
	protected bool isMoving()
	{
		// Only X and Z count, so falling alone never reads as moving; 0.45 is the threshold on
		// either axis.
		if (Math.Abs(Velocity.X) >= Math.Abs(0.45f) || Math.Abs(Velocity.Z) >= Math.Abs(0.45f))
		{
			return true;
		}
		return false;
	}
}
