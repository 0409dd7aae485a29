/*
 * Drives a tutorial level as a linear sequence of steps, each finished by a trigger such as a body
 * entering an area, a sign's dialog ending, enough enemies or targets destroyed, or sleeping in a
 * bed. Each trigger calls StepComplete with the step just finished, and StepComplete reveals or
 * frees the scene nodes that set up the next step. Sign dialog handlers in between grant or remove
 * abilities and spawn enemies, targets or mood objects. Ability.unlocked is swapped for a
 * tutorial-only list on entry and restored on exit, and whichmusic tracks the playing track so the
 * music swaps can carry playback position over.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class Tutorial : levelinit
{
	/// <summary>
	/// Each value names a step being finished. Its integer value is what the triggers pass to
	/// StepComplete.
	/// </summary>
	enum Steps {Movement, Talking, Objects, BasicToolsAndCombat, TargetPractice, Warps, Emotions, MovementTechniques, OtherTools}
	/// <summary>
	/// Starts at Movement, the enum's default value, until the first StepComplete call.
	/// </summary>
	Steps Step;
	Label Instructions;
	/// <summary>
	/// Id of the track playing now. It is the source that the next music swap copies progress from.
	/// </summary>
	AudioManager.Ids whichmusic = AudioManager.Ids.Tutorial;
	

	int boxesinarea = 0;
	int deadrabbits = 0;
	int destroyedtargets = 0;

	/// <summary>
	/// The player's real unlocked list, held here so _ExitTree can put it back.
	/// </summary>
	List<Ability.Equip> oldequipped;


	public override void _Ready()
	{
		base._Ready();
		// Only the reference is kept. A new list is assigned on the next line, so the tutorial's
		// Add and Remove calls go to that new list and leave this one alone.
		oldequipped = Ability.unlocked;
		Ability.unlocked = new List<Ability.Equip>(){default(Ability.Equip)};
		Instructions = GetNode<Label>("UserInterface/NinePatchRect/Label");
		Instructions.Text = "Welcome to Kitten Love Online. Use either the WASD keys, your thumbstick, or the touchscreen to move. You can use the spacebar, the A button, or the button on your touchscreen that says \"Jump\" to jump. Move and walk to the sleeping cat.";
	}

	public void StepComplete(int ste)
	{
		// Ignores a repeat completion of the current step, such as extra target or rabbit deaths
		// past three. Movement is exempt because Step already equals Movement before the first
		// step is done, and without the exemption the first trigger would be swallowed.
		if (Step != Steps.Movement && Step == (Steps)ste)
		{
			return;
		}
		Step = (Steps)ste;
		a.Play((int)AudioManager.Ids.Emerod, 1.7f, 0f, Mathf.LinearToDb(0.25f));
		// Shows the step as 1-based, so finishing Movement prints 1.
		GameManager.PrintDebug("Current Tutorial Step: " + (Step+1).ToString(), GameManager.OutputType.Standard);
		// Each case handles the step just finished, then sets up the instructions and nodes for
		// the next one.
		switch (Step)
		{
			case Steps.Movement:
				GetNode<Node>("Entities/CuCatNPC4").QueueFree();
				Instructions.Text = "Great job! You just took your first steps into a world filled with Kittens and love! The next step is just as easy. Simply walk up to that Sign and meow to read it! To meow, simply press R, or the B button if you're using a controller, or the button on the touchscreen that says \"Meow\".";
				GetNode<Node3D>("Entities/Sign2").Visible = true;
			break;
			
			case Steps.Talking:
				((Control)(Instructions.GetParent())).Visible = false;
				GetNode<Node3D>("Entities/Sign2").QueueFree();
				GetNode<Node>("Step2Blocker").QueueFree();
				GetNode<Node3D>("Entities/Sign3").Visible = true;
			break;

			case Steps.Objects:
				((Control)(Instructions.GetParent())).Visible = true;
				Instructions.Text = "Great job! The other hallway should be open now!";

				GetNode<Node3D>("Entities/BoxArea").QueueFree();
				GetNode<Node>("Step4Blocker").QueueFree();
				GetNode<Node3D>("Entities/Sign4").Visible = true;
			break;

			case Steps.BasicToolsAndCombat:
				// Frees any leftover Enemy children once the rabbit fight is won.
				foreach(Node x in GetNode<Node>("Entities").GetChildren())
				{
					if (x is Enemy)
					{
						x.QueueFree();
					}
				}
				Instructions.Text = "I told you you could do it! Read the sign again for the next step!";
				GetNode<DialogNPC>("Entities/Sign4").dialogKey = "TutorialSignTP";
				// Lowers health from the 90 given for the fight by _on_sign_4_dialog_trigger.
				player.hp = 3;
				NormalMusic();
			break;

			case Steps.TargetPractice:
				Instructions.Text = "Great work! You can keep practicing your aim if you wish. Talk to the new sign when you are ready to proceed.";
				GetNode<Node3D>("Entities/Sign5").Visible = true;
			break;

			case Steps.Warps:
				Instructions.Text = "Talk to the sign to learn about emotions. Sleep in the bed after you have collected at least one.";
				GetNode<Node3D>("Entities/Sign6").Visible = true;
			break;
			
			case Steps.Emotions:
				Instructions.Text = "Talk to the sign to learn about movement. Get to the top of the pillar using the flight wand and RPG.";
				GetNode<Node3D>("Entities/Sign6").QueueFree();
				GetNode<Node3D>("Entities/Sign7").Visible = true;
				GetNode<Node3D>("NavigationRegion3D/MeshInstance3D3").QueueFree();
				GetNode<CsgCombiner3D>("NavigationRegion3D/CSGCombiner3D").Visible = true;
				GetNode<CsgCombiner3D>("NavigationRegion3D/CSGCombiner3D").UseCollision = true;
			break;
			case Steps.MovementTechniques:
				Instructions.Text = "I Feel free to mess around with anything else. I think you're ready now! Many worlds await you! Go out and meowmeowmeowmeowmeowmeow! Step into the castle warp to return home!";
				Ability.unlocked.Remove(Ability.Equip.RPG);
				Ability.unlocked.Remove(Ability.Equip.Flight);
				playa.Equip.activeability = Ability.Equip.Pickup;
				Ability.unlocked.Add(Ability.Equip.Dash);
				Ability.unlocked.Add(Ability.Equip.Orb);
				Ability.unlocked.Add(Ability.Equip.PopcornGun);
				Ability.unlocked.Add(Ability.Equip.Grapple);
				Ability.unlocked.Add(Ability.Equip.Starbolt);
				Ability.unlocked.Add(Ability.Equip.Ball);
				playa.Equip.RefreshAbility();
				GetNode<Warp>("Entities/Exit").locked = false;
				GetNode<Node3D>("Entities/Sign7").QueueFree();
				GetNode<Node3D>("Entities/Exit").Visible = true;
			break;
			case Steps.OtherTools:
				Instructions.Text = "Tutorial complete.";
			break;
		}


	}

	/// <summary>
	/// Fires through each target's Death event, which is hooked up in _on_sign_4_dialog_trigger_2.
	/// The third destruction completes target practice.
	/// </summary>
	public void TargetDestroyed()
	{
		a.Play((int)AudioManager.Ids.Clapping, 2f, 0f, 1f);
		destroyedtargets++;
		if (destroyedtargets >= 3)
		{
			StepComplete((int)Steps.TargetPractice);
		}
	}

	public void SleptInBed()
	{
		StepComplete((int)Steps.Emotions);
	}

	private void _on_sign_3_dialog_trigger() //Talk
	{
		GetNode<Area3D>("Entities/BoxArea").Monitoring = true;
		GetNode<Area3D>("Entities/BoxArea").Visible = true;
		GetNode<Node3D>("Entities/Sign3").QueueFree(); //The old sign is dead. Long live the new sign.
	}

	private void _on_sign_4_dialog_trigger()
	{
		//Begin Step 4
		player.hp = 90;
		Ability.unlocked.Add(Ability.Equip.Pickup);
		// One scene is instantiated three times at positions a few units apart along x.
		var enemyScene = ResourceLoader.Load<PackedScene>("uid://crspyv51cdaj4");
		Enemy en1 = enemyScene.Instantiate<Enemy>();
		en1.Position = new Vector3(-16, 139, 1204);
		Enemy en2 = enemyScene.Instantiate<Enemy>();
		en2.Position = new Vector3(-13, 139, 1204);
		Enemy en3 = enemyScene.Instantiate<Enemy>();
		en3.Position = new Vector3(-9.5f, 139, 1204);
		var entities = GetNode<Node>("Entities");
		entities.AddChild(en1);
		entities.AddChild(en2);
		entities.AddChild(en3);
		en1.becomeHostile();
		en2.becomeHostile();
		en3.becomeHostile();
		// Each death is counted by Step4RabbitDeath, which completes the combat step at three.
		en1.Died += Step4RabbitDeath;
		en2.Died += Step4RabbitDeath;
		en3.Died += Step4RabbitDeath;
		IntensifyMusic();

	}
	private void _on_sign_4_dialog_trigger_2()
	{
		Ability.unlocked.Add(Ability.Equip.Crossbow);
		Ability.unlocked.Remove(Ability.Equip.Pickup);
		playa.Equip.activeability = Ability.Equip.Crossbow;
		playa.Equip.RefreshAbility();
		// Moves the target group into place before showing it. Snapping each target to the floor
		// then makes its new position its respawn point.
		Node3D Targets = GetNode<Node3D>("Entities/Targets");
		Targets.Position = new Vector3(-13.456f, 139, 1192);
		Targets.Visible = true;
		foreach(Node x in Targets.GetChildren())
		{
			if (x is DialogNPC xx)
			{
				xx.ApplyFloorSnap();
				xx.Death += TargetDestroyed;
				// Sets silent on every DialogNPC child.
				xx.silent = true;
				xx.SetNewSpawnPos(xx.GlobalPosition);
			}
		}
	}

	private void _on_sign_5_dialog_trigger()
	{
		Instructions.Text = "Jump into the warp to proceed.";
		// Frees every target once the player moves on, so later TargetDestroyed calls can't come
		// from them.
		foreach(Node y in GetNode<Node3D>("Entities/Targets").GetChildren())
		{
			y.QueueFree();
		}
		GetNode<Node3D>("Entities/InMapWarp").Visible = true;
		Ability.unlocked.Remove(Ability.Equip.Crossbow);
		playa.Equip.activeability = Ability.Equip.Pickup;
		playa.Equip.RefreshAbility();
	}
	private void _on_in_map_warp_body_entered(Node body)
	{
		// The warp finishes the Warps step, removes a mesh from the navigation region and switches
		// to the quiet track.
		if (body is player) //THIS IS THE WARP!
		{
			StepComplete((int)Steps.Warps);
			GetNode<Node3D>("NavigationRegion3D/MeshInstance3D2").QueueFree();
			DeIntensifyMusic();
		}
	}
	public override void _ExitTree()
	{
		base._ExitTree();
		// Puts the saved unlocked list back before the data is saved.
		Ability.unlocked = oldequipped;
		Flags.SaveData();
	}
	private void _on_sign_6_dialog_trigger()
	{
		var mood = ResourceLoader.Load<PackedScene>("uid://bo1auim1t1q7");

		// Spawns 60 mood objects at the player's position.
		for (int i = 0; i < 60; i++)
		{
			SpawnMoodObject(mood, playa.Position);
		}
		
	}
	private void _on_sign_7_dialog_trigger()
	{
		Ability.unlocked.Add(Ability.Equip.Flight);
		Ability.unlocked.Add(Ability.Equip.RPG);
		playa.Equip.activeability = Ability.Equip.RPG;
		playa.Equip.RefreshAbility();
	}
	/// <summary>
	/// Completes the combat step once three of the rabbits spawned by the sign 4 dialog have died.
	/// </summary>
	private void Step4RabbitDeath()
	{
		deadrabbits++;
		GameManager.PrintDebug("Dead Rabbits: " + deadrabbits,GameManager.OutputType.Standard);
		if (deadrabbits >= 3)
		{
			StepComplete((int)Steps.BasicToolsAndCombat);
		}
	}

	/// <summary>
	/// Counts Step3Boxes bodies now inside the area. Exits lower the count, so the step completes
	/// only when three boxes are inside together. For example, if boxes go in, in, out, in, the
	/// count runs 1, 2, 1, 2 and the step has not fired.
	/// </summary>
	private void _on_box_area_body_entered(Node body)
	{
		if (body.IsInGroup("Step3Boxes"))
		{
			boxesinarea++;
			// Uses equality rather than >= because the boxes are freed as soon as the count
			// reaches 3.
			if (boxesinarea == 3)
			{
				foreach(Node x in GetTree().GetNodesInGroup("Step3Boxes"))
				{
					x.QueueFree();
				}
				StepComplete((int)Steps.Objects);
			}
		}
	}

	private void _on_box_area_body_exited(Node body)
	{
		if (body.IsInGroup("Step3Boxes"))
		{
			boxesinarea--;
		}
	}
	private void _on_pillar_entered_climbed(Node body)
	{
		if (body is player)
		{
			StepComplete((int)Steps.MovementTechniques);
		}
	}
	private void _on_sleep_cat_body_entered(Node body)
	{
		if (body is player)
		{
			StepComplete((int)Steps.Movement);
		}
	}

	/// <summary>
	/// The three music methods move playback from the current track to the target track while
	/// keeping its progress, then record the target track so the next swap starts from it.
	/// </summary>
	public void IntensifyMusic()
	{
		a.PlayCopyProgress((ushort)whichmusic, (int)AudioManager.Ids.TutorialLoud, 0.9f, 0f, 1f); whichmusic = AudioManager.Ids.TutorialLoud;
	}

	public void DeIntensifyMusic()
	{
		a.PlayCopyProgress((ushort)whichmusic, (int)AudioManager.Ids.TutorialQuiet, 0.9f, 0f, 1f); whichmusic = AudioManager.Ids.TutorialQuiet;
	}
	public void NormalMusic()
	{
		a.PlayCopyProgress((ushort)whichmusic, (int)AudioManager.Ids.Tutorial, 0.9f, 0f, 1f); whichmusic = AudioManager.Ids.Tutorial;
	}
}
