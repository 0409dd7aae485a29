/*
 * While mounted, fires a missile on each just-pressed "meow" action once the mounter's equipment
 * cooldown reaches zero, alternating launch offsets on either side, then sets that cooldown to 3.
 */
using Godot;

public partial class RocketTank : Vehicle
{
	PackedScene missile;
	private bool RLaunch = true;
	private float cooldown;
	public override void _Ready()
	{
		base._Ready();
		missile = ResourceLoader.Load<PackedScene>("uid://cd501nrx4knya");
	}
	public override void _PhysicsProcess(double delta)
	{
		base._PhysicsProcess(delta);
		if (mounted && Input.IsActionJustPressed("meow") && mounter.Equip.cooldown <= 0)
		{
			MCMissile rocket = missile.Instantiate<MCMissile>();
			rocket.redteam = false;
			if (RLaunch)
			{
				// Rotating the offset by the tank's yaw keeps the launch point beside the tank as
				// it turns.
				rocket.Position = Position + (new Vector3(0.5f, 1.15f, 0.0f).Rotated(Vector3.Up, Rotation.Y));
				RLaunch = false;
			}
			else
			{
				rocket.Position = Position + ((new Vector3(-0.5f, 1.15f, 0.0f)).Rotated(Vector3.Up, Rotation.Y));
				RLaunch = true;
			}
			rocket.Basis = springarm.Basis;
			GetTree().CurrentScene.AddChild(rocket);
			mounter.Equip.cooldown = 3;
		}
	}
}
