/*
 * Drops a random rigid-body prop at the marker's position every five seconds while active, playing
 * a sound each time.
 */
using Godot;

public partial class Spout : MeshInstance3D
{
	[Export] public bool active=true;
	Marker3D pointofcreation;
	Vector3 createpos;
	SceneTreeTimer timer;
	PackedScene prop;
	AudioStreamPlayer3D createsound;
    private string[] props={
		"uid://cd2yxkvsjhsp2",
		"uid://d2j6c8qfq3g7q",
		"uid://clq6hdumj5p3p",
		"uid://yqpptw4u7vcr",
		"uid://cd2yxkvsjhsp2",
	};
    public override void _Ready()
    {
		createsound=GetNode<AudioStreamPlayer3D>("createsfx");
        pointofcreation=GetNode<Marker3D>("Marker3D");
		// RandRange includes both ends, so the index is 0 to 4; the first and last entries are
		// equal, so that scene is drawn 2 times in 5.
		prop=ResourceLoader.Load<PackedScene>(props[GD.RandRange(0,props.Length-1)]);
		createpos=pointofcreation.GlobalPosition;
		if(active){
			GetTree().CreateTimer(5).Timeout+=Create;
		}
    }

	public void Create(){
		createsound.Play();
		RigidBody3D obj=prop.Instantiate<RigidBody3D>();
		obj.Position=createpos;
		GetTree().CurrentScene.AddChild(obj);
		// The next prop is loaded right after each spawn, ready for the following call.
		prop=ResourceLoader.Load<PackedScene>(props[GD.RandRange(0,props.Length-1)]);
		// Active is checked on every spawn, so clearing it stops the chain only after the pending
		// timer fires one more time.
		if(active){
			GetTree().CreateTimer(5).Timeout+=Create;
		}
	}
}
