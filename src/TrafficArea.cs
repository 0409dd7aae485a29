/*
 * Halves the speed of each Traffic rigid body that enters and turns it a quarter turn about Y.
 */
using Godot;

public partial class TrafficArea : Area3D
{
	private void _on_body_entered(Node body)
	{
		if (body.IsInGroup("Traffic"))
		{
			RigidBody3D rigidbody = body as RigidBody3D;
			if (rigidbody != null)
			{
				rigidbody.LinearVelocity /= 2;
				rigidbody.RotateY(Mathf.Pi / 2);
			}

		}
	}
}
