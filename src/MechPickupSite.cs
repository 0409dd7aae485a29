using Godot;

public partial class MechPickupSite : Area3D
{
	Node3D UFO;
	Node3D beam;
    bool done=false;
	MechVehicle mech;
	AudioManager Audio;
    public override void _Ready()
    {
		beam=GetNode<Node3D>("Beam");
		UFO=GetNode<Node3D>("Fighterjet");
		Audio=GetNode<AudioManager>("/root/AudioManager");
    }

    private void _on_body_entered(Node3D body)
    {
		if(!done && body.IsInGroup("Mech")){
			mech=(MechVehicle)body;
			// Set as the carry-off starts, so a mech entering again during it starts no second one;
			// nothing clears it.
			done=true;
			Audio.Play((int)AudioManager.Ids.Spaceship);
			UFO.Visible=true;
			Tween tween=GetTree().CreateTween();
			// Slides the craft 245 units along local Z over 6 seconds at constant speed. Reveal
			// runs only when it arrives.
			tween.TweenProperty(UFO,"position",new Vector3(UFO.Position.X,UFO.Position.Y,UFO.Position.Z+245f),6).SetTrans(Tween.TransitionType.Linear);
			tween.Finished+=Reveal;
		}
    }

	void Reveal(){
		Audio.Play((int)AudioManager.Ids.Robotalk);
		mech.unMount();
		mech.QueueFree();
		beam.Visible=true;
	}
}
