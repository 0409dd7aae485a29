using Godot;

public partial class CSEnemy : CharacterBody3D
{
	/// <summary>
	/// Squared distance is compared to 200*200 = 40000, so the enemy acts only within 200 units.
	/// </summary>
	Node3D model, target;
	bool dead;
	Vector3 moveDir = Vector3.Zero;
	[Export]
	protected float Speed = 30; //init speed
	public sbyte hp = 3; //his hp

	[Signal]
	public delegate void DiedEventHandler();

	public override void _Ready() //loading
	{
		model = GetNode<CollisionShape3D>("collide"); //finding collider
		target = GetTree().GetFirstNodeInGroup("Player") as Node3D; //finding player
	}

	//update player position. assumes to be located on floor --> ignores height difference
	public override void _PhysicsProcess(double delta)
	{
		float dist = Position.DistanceSquaredTo(target.Position); //squared distance to player
		if (dist < 200 * 200)
		{ //only act within limited range

			if (!dead)
			{
				Vector3 lp = target.Position; //localspace player position
				// dist is squared here, so 200 means about 14.1 units; closer than that, moveDir
				// keeps its last value.
				if (dist > 200) //only face player if far
				{
					moveDir = Position.DirectionTo(lp);
														//face player if far
					Transform3D look = Transform.LookingAt(new Vector3(lp.X, lp.Y, lp.Z), Vector3.Up);
					//Quat class means quaternion. the function on quaternion let's you slerp wich is rotating by limited amount. 
					model.Quaternion = model.Quaternion.Slerp(look.Basis.GetRotationQuaternion(), (float)delta);
				}
				Velocity = Velocity.Lerp(moveDir * Speed, (float)delta * 0.28f); //lerp is a transition from a to b by interpolant
			}

			// Runs even when dead, so a killed enemy keeps sliding on its last velocity until it
			// is freed.
			MoveAndSlide();
			if (!dead) // Go in the direction of knock, separate to not move into player
			{
				for (int i = 0; i < GetSlideCollisionCount(); i++)
				{
					var c = GetSlideCollision(i);
					if (c.GetCollider(0) is CSPlayer pc)
					{
						// The normal points back toward this enemy, so negating it pushes the
						// player away. Knock replaces velocity.
						pc.Knock(-c.GetNormal(0), 45);
						pc.takeDamage(this, 1);
					}
					else if (c.GetCollider(0) is CSEnemy e)
					{
						e.Knock(-c.GetNormal(0), 15);
					}
					else
						Knock(c.GetNormal(0), 15);
				}
			}
		}
	}

	public void Knock(Vector3 dir, byte strength)
	{
		Velocity = dir * strength;
	}

	//take damage, maybe die
	public virtual void takeDamage(Node3D source, sbyte amount)
	{
		if (hp - amount > 0)
		{
			hp -= amount;
		}
		else if (!dead)
		{
			EmitSignal(SignalName.Died);
			dead = true;
			Die();

			return;
		}
	}

	void Die()
	{
		var parts = GetNode<GpuParticles3D>("GPUParticles3D");
		parts.TopLevel = true;
		parts.Emitting = true;
		GetTree().CreateTimer(0.6).Timeout += QueueFree;
	}
}
