/*
 * Once the player enters this door, it plays a laugh sound and frees its parent node, which
 * removes the door with it.
 */
using Godot;

public partial class SelfEraseDoor : RoomEnterDoor
{
	
	protected override void _on_area_entered(Node3D body){
		base._on_area_entered(body);
		if(body is player){
			
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.BeastLaugh, 0.85f); 
			GetParent().QueueFree();
			
		}
	}
}
