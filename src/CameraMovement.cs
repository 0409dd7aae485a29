/*
 * Turns this node, and so the camera on its spring arm, from player input: mouse motion on
 * desktop, screen drags on mobile, and a joypad stick every physics frame. The mobile flag,
 * MouseSensitivity and hascontrol come from GameManager through the static import.
 */
using Godot;
using static GameManager;

public partial class CameraMovement : Node3D
{
	[Export]
	public Camera3D camera;
	public override void _Ready()
	{
		camera = GetNode<Camera3D>("SpringArm3D/Camera3D");
		// A top-level node ignores its parent's transform, so its owner must place it, as
		// CarVehicle does each frame.
		TopLevel = true;
		Input.MouseMode = Input.MouseModeEnum.ConfinedHidden;
	}
	
	public override void _UnhandledInput(InputEvent @event)
	{
		if (!mobile)
		{
			if (@event is InputEventMouseMotion mouseMotion)
			{
				var rot = RotationDegrees;
				rot.X -= mouseMotion.Relative.Y * MouseSensitivity;
				rot.Y -= mouseMotion.Relative.X * MouseSensitivity;
				rot.X = Mathf.Clamp(rot.X, -360, 360);
				// Yaw wraps into 0 to 360, so 2 degrees turned 5 further left becomes 357.
				rot.Y = Mathf.Wrap(rot.Y, 0, 360);
				RotationDegrees = rot;
			}
		}
		else
		{
			if (@event is InputEventScreenDrag drag)
			{
				// Only drags right of x = 600 pixels turn the camera; other drags are ignored
				// here.
				if (drag.Position.X > 600)
				{
					var rot = RotationDegrees;
					rot.X -= drag.Relative.Y * MouseSensitivity;
					rot.Y -= drag.Relative.X * MouseSensitivity;
					rot.X = Mathf.Clamp(rot.X, -360, 360);
					rot.Y = Mathf.Wrap(rot.Y, 0, 360);
					RotationDegrees = rot;
				}
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (Input.IsActionJustPressed("click") && hascontrol)
		{
			Input.MouseMode = Input.MouseModeEnum.ConfinedHidden;
		}

		if (Input.GetConnectedJoypads().Count > 0)
		{
			// A deadzone of -1 uses each action's own deadzone; dir.X comes from the up/down
			// actions and drives pitch, at most one degree per physics frame.
			var dir = Input.GetVector("cam_up", "cam_down", "cam_left", "cam_right", -1);

			var rot = RotationDegrees;
			rot.X -= dir.X * 1f;
			rot.Y -= dir.Y * 1f;
			rot.X = Mathf.Clamp(rot.X, -360, 360);

			rot.Y = Mathf.Wrap(rot.Y, 0, 360);
			RotationDegrees = rot;
		}
	}
}
