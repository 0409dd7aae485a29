/*
 * Sets up the outdoor level after the base level setup. It removes one NPC once a saved flag is
 * set, and opens the intro dialog only when another flag is still unset.
 */
using Godot;
using System;

public partial class Outside : levelinit
{
	
	public override void _Ready()
	{
		base._Ready();
		
		if(Flags.array[(int)Flags.Saves.OutdoorRoom]){
			GetNode<Node3D>("Entities/CuCatNPC5").QueueFree();
		}
		
		if(!Flags.array[(int)Flags.Saves.DidThing]){
			var box = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste").Instantiate<DialogBox>();
			box.key = "Intro";
			GetNode<CanvasLayer>("%UserInterface").AddChild(box);
			// Set right after the box is added, so a later _Ready skips the intro while this flag
			// stays true.
			Flags.array[(int)Flags.Saves.DidThing] = true;
		}

	}
	void TestEvent(){
		playa.Position = player.initpos;
	}
	
	void ShowRoom(){

		GetNode<Node3D>("Entities/RoomEnterDoor").Visible = true;

	}

}
