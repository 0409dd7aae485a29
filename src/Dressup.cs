using Godot;

public partial class Dressup : levelinit
{
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		base._Ready();
	}
	/// <summary>
	/// Plays a sound and reveals the door into the room.
	/// </summary>
	void ShowRoom()
	{
		a.Play((int)AudioManager.Ids.WeirdAmb2, 1.25f, 0f, 1);
		GetNode<Node3D>("RoomEnterDoor").Visible = true;
	}
}
