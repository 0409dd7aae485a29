/*
 * Moves props between the world and ItemManager.Inventory. A physics-frame check picks up the prop
 * the Grabber ray hits when interact is pressed, and Drop returns an inventory prop to the current
 * scene in front of the ray. The ray excludes the parent body, so the player's own collider does
 * not block it.
 */
using Godot;

public partial class FirstPersonAbility : Node3D
{
	[Signal] public delegate void PickedUpEventHandler();
	[Signal] public delegate void BarSelectedEventHandler(byte index, bool reload);

	public bool Looking;
	public byte itemSlot;
	RayCast3D Grabber;

	public override void _Ready()
	{
		Grabber = GetNode<RayCast3D>("%Camera3D/Grabber");
		Grabber.AddException(GetParent<CollisionObject3D>());
	}

	public override void _PhysicsProcess(double delta)
	{
		// A picked prop leaves the world and waits in the inventory until it is dropped.
		if (FirstPersonPlayer.hascontrol && Input.IsActionJustPressed("interact") && Grabber.GetCollider() is Prop prop && prop.CanBePicked)
		{
			prop.GetParent().RemoveChild(prop);
			ItemManager.Inventory.Add(prop);
			EmitSignal(SignalName.PickedUp);
			FirstPersonGUI.PrintStatus("Picked up " + prop.type);
		}
	}

	public void ChangeSlot(byte slot)
	{
		itemSlot = slot;
		EmitSignal(SignalName.BarSelected, slot, true);
	}

	public void Drop(int slot)
	{
		Prop prop = ItemManager.Inventory[slot];
		if (!ItemManager.PropDataArray[(int)prop.type].CanDrop)
			return;
		ItemManager.Inventory.RemoveAt(slot);
		GetTree().CurrentScene.AddChild(prop);
		// Places the prop one unit along the grabber's forward axis (-Z) from the ray origin.
		prop.GlobalPosition = Grabber.GlobalPosition - Grabber.GlobalBasis.Z;
	}
}
