/*
 * Runs an opponent that follows a navigation path while the parent CtfManager's started flag is
 * set, and trades the flag with players on contact. Each physics frame hands a desired velocity to
 * the NavigationAgent3D, and _on_velocity_computed eases toward the safe velocity it returns
 * before moving the body. On contact with a player, it either takes the player's flag or drops its
 * own, spawning a FlagPickup that is registered with the manager.
 */
using Godot;

public partial class CTFAI : CharacterBody3D
{
	

	NavigationAgent3D NavAgent;
	float speed;
	MeshInstance3D Model;
	MeshInstance3D FlagModel;
	public bool hasflag = false;
	CtfManager m;
	Vector2 lookDir;

	public override void _Ready()
	{
		


		NavAgent = GetNode<NavigationAgent3D>("NavigationAgent3D");
		Model = GetNode<MeshInstance3D>("RootNode/Skeleton3D/cu_cat_mesh");
		FlagModel = GetNode <MeshInstance3D>("RootNode/Item");
		speed = 4.5f;
		m= GetParent<CtfManager>();
	}

    public void UpdateTarget(Vector3 Target)
	{
		NavAgent.TargetPosition = Target;
	}

	void _on_velocity_computed(Vector3 safe)
	{
		// Velocity moves at most 0.5 toward the safe velocity per call, so starts, stops and turns
		// ramp over several calls.
		Velocity = Velocity.MoveToward(safe, 0.5f);
		MoveAndSlide();
	}

	public override void _PhysicsProcess(double delta)
	{
		if(m.started == true){
			if (hasflag == true){
			FlagModel.Visible = true;
		}else
		{
			FlagModel.Visible = false;
		}
		Vector3 currentAgentPosition = GlobalTransform.Origin;
		Vector3 dir1 = ((NavAgent.GetNextPathPosition() - currentAgentPosition).Normalized()) * speed;
			NavAgent.Velocity = dir1;
			// The axes are swapped so Angle() gives yaw measured from +Z. A step of (0,0,4.5)
			// gives lookDir (4.5,0) and angle 0.
			lookDir = new Vector2(dir1.Z, dir1.X);
			var rot = Model.Rotation;
			rot.Y = Mathf.LerpAngle(rot.Y, lookDir.Angle(), (float)delta * 12);
			Model.Rotation = rot;
		
		}
		
	}

	void _on_hurtarea_body_entered(Node3D body)
	{
		if(body.IsInGroup("Player")){
			player p = (player)body;
			if(!hasflag && p.Equip.activeability == global::Ability.Equip.Flag){
				p.Equip.activeability = global::Ability.Equip.Pickup;
				p.Equip.RefreshAbility();
				

				FlagPickup flag = ResourceLoader.Load<PackedScene>("uid://dv6dbol3gc3wx").Instantiate<FlagPickup>();
				flag.Position = new Vector3(p.Position.X,flag.Position.Y,p.Position.Z);
				
				
				// Swapping the axes back restores the opponent's world heading. At speed 4.5 the
				// horizontal knock is about 45 and the vertical knock is 5.
				p.knock = new Vector3(lookDir.Y,0.5f,lookDir.X) * 10;
				flag.waitTime = 100;
				
				m.newFlag(flag);
				m.AddChild(flag);
				m.PlayerBeat();
				
				
			}else if (hasflag == true)
			{
				hasflag = false;
				FlagPickup flag = ResourceLoader.Load<PackedScene>("uid://dv6dbol3gc3wx").Instantiate<FlagPickup>();
				flag.Position = new Vector3(Position.X,flag.Position.Y,Position.Z);
				// The dropped flag pushes this opponent along the player's own horizontal
				// velocity, at five times its size.
				Vector2 lookDir2 = new Vector2(p.Velocity.Z, p.Velocity.X);
				Velocity = new Vector3(lookDir2.Y, 0.5f, lookDir2.X) * 5;
				flag.waitTime = 100;
				
				
				
				m.newFlag(flag);
				m.AddChild(flag);
				m.AiBeat();
			}
		}
		
	}
}
