/*
 * A rideable Godot body: a player that touches it while it is active is mounted, the player's
 * ability is switched to Vehicle and the vehicle camera takes over. Each physics tick it counts
 * down the remount delay, smooths the camera rig toward the body, turns mounted input into
 * velocity relative to the camera yaw, slides, pins the rider to the seat and pushes rigid bodies
 * it hits. Jump dismounts, restores the saved ability, launches the rider upward and blocks
 * remounting for 250 ticks.
 */
using System;
using Godot;


public partial class Vehicle : CharacterBody3D
{
//mounting
	public bool mounted = false;
	protected player mounter;

//movement
	[Export] private float Speed = 6.0f;
	[Export] private float accel = 2.0f;
	[Export] private float weight = 6.0f;
	private float gravity = (float)ProjectSettings.GetSetting("physics/3d/default_gravity");
	[Export] private float push_force = 0.5f;

// camera
	protected Node3D springarm;
	private const float cam_smooth = 5;
	private Camera3D camera;


//general
	public AnimationPlayer Animation;
	public Node3D model;
	[Export] string modelpath;
	private bool active = false;
	/// <summary>
	/// Physics ticks left before mounting is allowed again.
	/// </summary>
	private short tta = 0;
	[Export] private byte health;
	[Export] bool showPlayer = true;
	[Export] bool applyGravity = true;
	[Export] Node3D seat;
	private Ability.Equip prev;

	public override void _Ready()
	{
		Animation = GetNodeOrNull<AnimationPlayer>("RootNode/AnimationPlayer");
		springarm = GetNode<Node3D>("%VehicleCam");
		camera = GetNode<Camera3D>("%VehicleCam/SpringArm3D/Camera3D");
		model = GetNode<Node3D>(modelpath);
	}

	public override void _PhysicsProcess(double delta)
	{	
		// Once the countdown is spent, active stays true every tick until unMount clears it.
		if (tta > 0)
		{
			tta--;
		}
		else
		{
			active = true;
		}
		Vector3 velocity = Velocity;

		// The rig closes delta*5 of the gap per tick; at delta 1/60 that is about 8%.
		springarm.Position = springarm.Position.Lerp(Position, (float)delta * cam_smooth);
		Animations();
		CameraProcess(delta);
		
		if (mounted)
		{
			mounter.Position = Position;
		}
		//gravity
		if (applyGravity && !IsOnFloor())
		{
			velocity.Y -= gravity * (float)delta;
		}

		Vector3 direction = InputProcess();

		//move
		if (mounted && Input.IsActionJustPressed("jump"))
		{
			unMount();
		}

		// Input is turned by the camera yaw so forward follows the view, then normalized so
		// diagonals are not faster.
		direction = direction.Rotated(Vector3.Up, springarm.Rotation.Y).Normalized();
		// When unmounted the target is zero, so the vehicle eases to a stop; Y is eased toward
		// zero as well.
		velocity = velocity.Lerp(direction * Speed, accel * (float)delta);

		Velocity = velocity;
		MoveAndSlide();
		//seat
		if (showPlayer && mounted)
		{
			// Done after MoveAndSlide so the rider matches the final position.
			mounter.GlobalPosition = seat.GlobalPosition;
		}
		//collide
		for (int i = 0; i < GetSlideCollisionCount(); i++)
		{
			KinematicCollision3D col = GetSlideCollision(i);
			if (col.GetCollider(0) is RigidBody3D)
			{
				RigidBody3D collider = (RigidBody3D)col.GetCollider(0);
				// Bodies above get an impulse that scales with speed; others get a constant push
				// of weight.
				if (collider.Position.Y > Position.Y)
				{
					collider.ApplyCentralImpulse(-col.GetNormal() * (push_force * Velocity));
				}
				else
				{
					collider.ApplyCentralForce(-col.GetNormal() * weight);
				}
			}
		}
	}

	private void _on_body_entered(Node3D body)
	{
		if (!active || body is not player) return;
		mounter = (player)body;
		// Kept so unMount can restore the rider's previous ability.
		prev = mounter.Equip.activeability;
		mounter.Equip.activeability = Ability.Equip.Vehicle;
		mounter.Equip.RefreshAbility();
		mounter.mounted = true;
		if (!showPlayer)
		{
			mounter.Visible = false;
		}
		mounter.SetCollisionLayerValue(1, false);
		mounted = true;
		camera.Current = true;
	}

	public virtual Vector3 InputProcess()
	{
		Vector3 direction = Vector3.Zero;
		if (mounted)
		{

			direction.X = Input.GetAxis("move_left", "move_right");
			direction.Z = Input.GetAxis("move_forward", "move_back");
		}
		return direction;
	}

	public virtual void Animations()
	{

	}

	public void unMount()
	{
		mounted = false;
		mounter.mounted = false;
		mounter.Equip.activeability = prev;
		mounter.Equip.RefreshAbility();
		camera.Current = false;
		// Keeps horizontal speed and adds a fixed upward launch.
		mounter.Velocity = new Vector3(Velocity.X, 12.5f, Velocity.Z);
		mounter.SetCollisionLayerValue(1, true);
		if (!showPlayer)
		{
			mounter.Visible = true;
		}
		active = false;
		tta = 250;
	}

	public bool isMoving()
	{
		// Counts as moving once either horizontal speed exceeds 1.
		if (Math.Abs(Velocity.X) > Math.Abs(1) || Math.Abs(Velocity.Z) > Math.Abs(1))
		{
			return true;
		}
		return false;
	}

	private void CameraProcess(double delta)
	{
		if (mounted)
		{
			camera.Current = true;
			Vector3 rotated_model = model.GlobalRotation;
			// Model yaw eases toward camera yaw at delta*12 per tick.
			rotated_model.Y = Mathf.LerpAngle(model.GlobalRotation.Y, springarm.Rotation.Y, (float)delta * 12);
			model.GlobalRotation = rotated_model;
			if (showPlayer)
			{
				mounter.model.Rotation = rotated_model;
			}
		}
	}
}
