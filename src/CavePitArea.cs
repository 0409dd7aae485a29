/*
 * Once playereligable is set by the sacred water area, a player entering plays a scream and shows
 * RoomEnterDoor.
 */
using Godot;

public partial class CavePitArea : Area3D
{
	public bool playereligable;
	private void _on_body_entered(Node body){
		if (body is player && playereligable ){
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.CatScrem,0.1f);
			GetNode<Node3D>("RoomEnterDoor").Visible = true;
		}
	}
}
