/*
 * While a Player-group body is inside, the "meow" action presses the button: an optional recolor,
 * animation and sound, an optional one-use lock, then Press, which emits Pressed unless a subclass
 * overrides it.
 */
using Godot;


public partial class Button : Area3D
{
	[Export]
	private bool toggle = true;
	[Export]
	private bool pressonce = false;
	
	private MeshInstance3D ButtonMesh;
	private AnimationPlayer Animate;

	private AudioManager Audio;

	protected bool canpress = true;

	[Signal] public delegate void PressedEventHandler();
	public override void _Ready()
	{
		ButtonMesh = GetNode<MeshInstance3D>("button/Cylinder");
		Animate = GetNode<AnimationPlayer>("button/AnimationPlayer");
		Audio = GetNode<AudioManager>("/root/AudioManager");
	}

	bool inPressArea = false;
	private void _on_body_entered(Node3D body)
	{
		if (body.IsInGroup("Player"))
		{
			inPressArea = true;
		}
	}
	private void _on_body_exited(Node3D body)
	{
		if (body.IsInGroup("Player"))
		{
			inPressArea = false;
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (inPressArea)
		{
			if (canpress && Input.IsActionJustPressed("meow"))
			{
				if (toggle == true)
				{
					// The material is duplicated before recoloring so the new color applies only
					// to this button's override.
					var material = (StandardMaterial3D)ButtonMesh.Mesh.SurfaceGetMaterial(0).Duplicate(); material.AlbedoColor = new Color(GD.Randf(),GD.Randf(),GD.Randf(),1);
					ButtonMesh.SetSurfaceOverrideMaterial(0, material);
					Animate.Play("CylinderAction");
					Audio.Play((int)AudioManager.Ids.ButtonPush);
				}
				if (pressonce == true)
				{
					canpress = false;
				}
				// Press runs even when toggle is false, since toggle only gates the visual and
				// sound feedback.
				Press();
			}
		}
	}
	protected virtual void Press()
	{
		EmitSignal(SignalName.Pressed);
	}
}
