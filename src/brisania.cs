/*
 * Level that reveals a hidden room after five scoreUp calls and trims foliage on mobile.
 */
using Godot;

public partial class brisania : levelinit
{
	byte score;
	Node3D room;
	public override void _Ready()
	{
		base._Ready();

		room=GetNode<Node3D>("RoomEnterDoor");

		if (GameManager.mobile)
		{
			// On mobile only the first 96 leaf and tree instances are drawn.
			GetNode<MultiMeshInstance3D>("leaf").Multimesh.VisibleInstanceCount = 96;
			GetNode<MultiMeshInstance3D>("tree").Multimesh.VisibleInstanceCount = 96;
        }
    }
	public void scoreUp()
	{
		score += 1;
		// Equality means the reveal happens once, at the fifth call.
		if (score == 5)
		{
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.WeirdAmb);
			room.Visible=true;
        }
	}
}
