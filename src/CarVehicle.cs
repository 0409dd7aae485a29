/*
 * A drivable body that a player mounts by touching it. While mounted, each physics frame it places
 * the player on the seat, moves the top-level camera rig along, and turns input into engine force
 * and steering. Mounting and unMount share state with the player: its mounted flag, active
 * ability, collision layer 1 and visibility. The previous ability is kept in prev to be restored.
 * After unMount, tta counts down 250 physics frames before active lets a touch mount again.
 */
using Godot;

public partial class CarVehicle : VehicleBody3D
{

	public bool mounted;
	protected player mounter;
	[Export] bool showPlayer;
	bool active;
	Ability.Equip prev;
	Camera3D camera;
	CameraMovement VehicleCam;
	short tta;
	float steer_target;
	AudioStreamPlayer3D EngineSound;
	Node3D seat;

	public override void _Ready()
	{
		camera = GetNode<Camera3D>("VehicleCam/SpringArm3D/Camera3D");
		VehicleCam = GetNode<CameraMovement>("VehicleCam");
		EngineSound = GetNode<AudioStreamPlayer3D>("EngineSound");
		seat = GetNode<Node3D>("Seat");
	}

	public override void _PhysicsProcess(double delta)
	{
		if (tta > 0)
		{
			tta--;
		}
		else
		{
			active = true;
		}

		if (mounted)
		{
			mounter.Position = seat.GlobalPosition;
			if (showPlayer)
			{
				mounter.GlobalRotation = seat.GlobalRotation;
			}
			VehicleCam.Position = Position;

			steer_target = Input.GetAxis("move_right", "move_left");
			// Full stick gives a target of 0.4 radians either way.
			steer_target *= 0.4f;

			if (Input.IsActionPressed("move_forward"))
			{
				float kmh = LinearVelocity.Length();
				// Low-speed push: speed 2 gives 200/2 = 100, speed 4 gives 50; from 5 up, or when
				// still, a flat 40.
				if (kmh < 5 && !Mathf.IsZeroApprox(kmh))
				{
					EngineForce = Mathf.Clamp(200 / kmh, 0, 100);
				}
				else
				{
					EngineForce = 40;
				}
			}
			else
			{
				EngineForce = 0;
			}

			// Checked after forward, so holding both keys reverses. Speed 10 gives -80, speed 1 is
			// clamped to -100, and from 100 up or when still it is -400.
			if (Input.IsActionPressed("move_back"))
			{
				float kmh = LinearVelocity.Length();
				if (kmh < 100 && !Mathf.IsZeroApprox(kmh))
				{
					EngineForce = -Mathf.Clamp(800 / kmh, 0, 100);
				}
				else
				{
					EngineForce = -400f;
				}
			}

			if (Input.IsActionJustPressed("jump"))
			{
				unMount();
			}

			// Steering eases toward the target by 1.5 radians per second.
			Steering = (float)Mathf.MoveToward(Steering, steer_target, 1.5 * (float)delta);

			if (Input.IsActionJustPressed("camera"))
			{
				// Clears roll to set a tipped car upright.
				Rotation = new Vector3(Rotation.X, Rotation.Y, 0);
			}
		}
	}

	public void unMount()
	{
		EngineForce = 0;
		mounted = false;
		mounter.mounted = false;
		mounter.Equip.activeability = prev;
		mounter.Equip.RefreshAbility();
		camera.Current = false;
		mounter.SetCollisionLayerValue(1, true);
		if (!showPlayer)
		{
			mounter.Visible = true;
		}
		active = false;
		// The player is still touching the body, so this delay keeps _on_body_entered from
		// mounting them again at once.
		tta = 250;
	}

	void _on_body_entered(Node3D body)
	{
		if (active)
		{
			if (body is player player)
			{
				mounter = player;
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
		}
	}
}
