/*
 * RaceCar bodies entering are stopped and moved back to a fixed global reset point.
 */
using Godot;

public partial class carreset : Area3D
{
	private void _on_body_entered(Node body){
		if(body.IsInGroup("RaceCar")){
			var newbody = (CharacterBody3D)body;
			newbody.Velocity = Vector3.Zero;
			newbody.GlobalPosition = new Vector3(361.74f,27f, 0);}
	}
}
