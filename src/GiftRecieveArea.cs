/*
 * Accepts the first FlowerGift rigid body to enter, freeing it and emitting GiftRecieved; later
 * bodies are ignored.
 */
using Godot;

public partial class GiftRecieveArea : Area3D
{
	bool done=false;
	[Signal]
	public delegate void GiftRecievedEventHandler();
	private void _on_body_entered(Node body)
	{
		if(body is RigidBody3D gift && !done && body.IsInGroup("FlowerGift"))
		{
			gift.QueueFree();
			EmitSignal(SignalName.GiftRecieved);
			done=true;
		}
	}
}
