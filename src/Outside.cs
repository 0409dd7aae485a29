using Godot;
using System;

public partial class Outside : levelinit
{
	
	public override void _Ready()
	{
		base._Ready();
		
		// Story flag 17 removes CuCatNPC5 from this level.
		if(Flags.array[17]){
			GetNode<Node3D>("Entities/CuCatNPC5").QueueFree();
		}
		
		// Flag 1 is set right away, so the intro dialog is made only once.
		if(!Flags.array[1]){
			var box = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste").Instantiate<DialogBox>();
			box.key = "Intro";
			GetNode<CanvasLayer>("%UserInterface").AddChild(box);
			Flags.array[1] = true;
		}

	}
	void TestEvent(){
		playa.Position = player.initpos;
	}
	
	void ShowRoom(){

		GetNode<Node3D>("Entities/RoomEnterDoor").Visible = true;

	}

}
