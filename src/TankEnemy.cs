/*
 * Drives a Soldier that starts with 3 hp and acts each physics frame only while it has a target.
 * It steers toward the next navigation path point and turns to face its movement. Within 25 units
 * it stops and fires a missile whenever its three-second cooldown has run out, alternating left
 * and right launch offsets. At zero hp it credits the opposing counter on its parent once the
 * player has joined, emits Died and moves back to its spawn position.
 */
using Godot;

public partial class TankEnemy : Soldier
{
	private PackedScene missile;
	private float cooldown;
	/// <summary>
	/// Flips after each shot so missiles alternate between the ±0.5 side offsets.
	/// </summary>
	private bool RLaunch;
	AudioStreamPlayer3D engine;
	public override void _Ready()
	{
		base._Ready();
		hp = 3;
		missile = (PackedScene)ResourceLoader.Load("uid://cd501nrx4knya");
		engine = GetNode<AudioStreamPlayer3D>("engine");
	}
	public override void _PhysicsProcess(double delta)
    {
		if(cooldown > 0)
		{
			cooldown -= (float)delta;
		}
		if(target != null)
		{
			if(!engine.Playing)
			{
				engine.Play(0);
			}
			Vector3 pos = GlobalTransform.Origin;
			Vector3 velocity;
			Vector2 dir;
			Vector3 ang;
			Vector3 normal = NavAgent.GetNextPathPosition() - pos;
			velocity = normal.Normalized() * speed;

			// Taking the (Z, X) order makes Angle() return atan2(X, Z), which is the yaw for
			// facing the velocity direction.
			dir = new Vector2(velocity.Z, velocity.X);
			ang = Rotation;
			// The weight is delta·12, about 0.2 per frame at 60 fps, and LerpAngle turns the
			// shorter way around.
			ang.Y = Mathf.LerpAngle(ang.Y,dir.Angle(),(float) delta * 12f);
			Rotation = ang;

			normal = Position;
			if(normal.DistanceTo(target.Position) < 25)
			{
				velocity = Vector3.Zero;
				if (cooldown <= 0)
				{
					//shoot
					MCMissile shoot = missile.Instantiate<MCMissile>();
					if (redteam)
					{
						shoot.redteam = true;
					}
					if (RLaunch)
					{
						// Rotating the offset by the tank's yaw keeps the launch points fixed
						// relative to the hull.
						shoot.Position = Position + (new Vector3(0.5f, 2, 0)).Rotated(Vector3.Up, Rotation.Y);
						RLaunch = false;
					}
					else
					{
						shoot.Position = Position + (new Vector3(-0.5f, 2, 0)).Rotated(Vector3.Up, Rotation.Y);
						RLaunch = true;
					}
					
					shoot.Rotation = shoot.Transform.LookingAt(new Vector3(target.GlobalPosition.X, target.GlobalPosition.Y, target.GlobalPosition.Z), Vector3.Up).Basis.GetRotationQuaternion().GetEuler();
					GetTree().CurrentScene.AddChild(shoot);
					// The missile's detector ignores the tank that fired it.
					shoot.detector.AddException(this);
					cooldown = 3f;
				}
			}
			NavAgent.Velocity = velocity;
			if (hp <= 0)
			{
				hp = 3;
				// A red tank's death scores for blue, and any other tank's death scores for red.
				if (parent.playerjoinedteam && redteam)
				{
					parent.bscore++;
				}
				else if (parent.playerjoinedteam)
				{
					parent.rscore++;
				}
				EmitSignal("Died");
				Position = SpawnPos;
			}
		}
    }
}
