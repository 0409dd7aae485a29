/*
 * Runs a title menu: on ready it gathers node references, fills the three save slot labels from
 * slot previews, starts menu music and gives the background its own shader material. Each physics
 * frame it counts down a byte timer that steps a hue shift on the background, then shows the
 * multiplayer client's connection state in a status label. Signal handlers swap between the main
 * buttons and save slots, play camera animations toward settings or tutorial, and start scene
 * loads. The loading flag, set once a slot is chosen, blocks most handlers, and the backwards flag
 * tells the animation-finished handler that a reversal is ending.
 */
using Godot;
using System;

public partial class NewTitle : Control
{

AudioManager AudioManager;
TextureRect bg;
bool loading;
/// <summary>
/// Physics frames left before the next hue step; starts at 50 and is then reset to a random 25 to
/// 50.
/// </summary>
byte i = 50;
float rand_hue;
CanvasLayer canvas;
SubViewport idiot;
MeshInstance3D menucat;
RichTextLabel status;
AnimationPlayer CameraAnimations;
Control MainOptionsContainer;
Vector3 InitCamPos;
Camera3D Cam;
VBoxContainer MainContainer;
VBoxContainer SaveContainer;

/// <summary>
/// Set true just before an animation is played in reverse, so the finish handler clears it instead
/// of toggling a panel.
/// </summary>
bool backwards = false;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		Input.MouseMode = Input.MouseModeEnum.Visible;

		MainContainer = GetNode<VBoxContainer>("Suv/MainScreen/VBoxContainer");
		SaveContainer = GetNode<VBoxContainer>("Suv/MainScreen/SaveSlots");

		// Focus goes to Begin only when a joypad is connected, so controller users have a starting
		// point.
		if (Input.GetConnectedJoypads().Count > 0)
		{
			GetNode<Control>("Suv/MainScreen/VBoxContainer/Begin").GrabFocus();
		}
		GetNode<OptionButton>("Suv/Options/GridContainer/SaveSlot").Selected = Flags.saveSlot;
		canvas = GetNode<CanvasLayer>("Suv");
		bg = GetNode<TextureRect>("Suv/Background");
		AudioManager = GetNode<AudioManager>("/root/AudioManager");
		AudioManager.StopAll();

		// This loop variable shadows the field i. A slot with a null preview keeps its scene
		// label, and a failure while formatting is printed and skipped.
		for (int i = 0; i < 3; i++)
		{
			TextureButton slot = GetNode<TextureButton>("Suv/MainScreen/SaveSlots/Slot" + i.ToString());
			SlotPreview info = Flags.PreviewSlot((byte)i);
			if (info != null)
			{
				try
				{
					slot.GetNode<Label>("Label").Text = "x" + info.emerodcount + "      " + GameManager.TimeFormat(info.time);
				}
				catch (Exception err)
				{
					GD.Print(err.Message);
				}
			}
		}

		AudioManager.Play((int)AudioManager.Ids.MusMenu, 1, 0, 1);

		// A deep copy, so the hue edits below change only this node's material, not the shared
		// resource.
		bg.Material = (ShaderMaterial)bg.Material.Duplicate(true);
		MainOptionsContainer = GetNode<Control>("Suv/MainScreen");
		status = GetNode<RichTextLabel>("Suv/Status");
		CameraAnimations = GetNode<AnimationPlayer>("AnimationPlayer");
		Cam = GetNode<Camera3D>("Camera3D");
		InitCamPos = Cam.Position;
		GetNode<Options>("Suv/Options")._Ready();
		GetNode<Options>("Suv/Options").SFX();
	}


	private void _on_begin_pressed()
	{

		// Ignores presses while loading or while a client request is pending; offline is cleared
		// only when connected, otherwise left as it was.
		if (loading == false && KaiMultiplayer.client.IsPending == false)
		{
			if (KaiMultiplayer.client.IsConnected == true)
			{
				GameManager.offline = false;
			}
			AudioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
			MainContainer.Visible = false;
			SaveContainer.Visible = true;
		}
	}
	
	// Called every physics frame. 'delta' is the elapsed time since the previous frame.
	public override void _PhysicsProcess(double delta)
	{
		if (i > 0)
		{
			i -= 1;
		}
		else
		{
			ShaderMaterial sm = (ShaderMaterial)bg.Material;
			// The hue climbs by 0.05 per step and wraps to 0 once it reaches 1, about twenty steps
			// per cycle.
			if (rand_hue < 1)
			{
				rand_hue += 0.05f;
			}
			else
			{
				rand_hue = 0;
			}
			sm.SetShaderParameter("Shift_Hue", rand_hue);
			bg.Material = sm;
			i = (byte)GD.RandRange(25, 50);
		}

		// Connecting states win and return early, so the later checks only run when nothing is in
		// progress.
		if (KaiMultiplayer.client.IsPending || KaiMultiplayer.client.IsConnecting)
		{
		status.Text = "Status: [color=yellow]Connecting...[/color]";
		return;
		}

		if (KaiMultiplayer.client.IsConnected)
		{
			status.Text = "Status: [color=green]Connected.[/color]";
			return;
		}

		if (KaiMultiplayer.client.IsNotConnected)
		{
			// Other reason values leave the status text as it was.
			switch (KaiMultiplayer.rejectreason)
			{
				case 0:
					status.Text = "Status: [color=red]Banned![/color]";
					break;
				case 1:
					status.Text = "Status: [color=red]Client and server version do not match![/color]";
					break;
			}
		}


	}

	private void _on_save_slot_reload_selected(int item)
	{
		Flags.ResetData();
		// The slot is stored before SaveSettings, so the chosen slot is the one saved.
		Flags.saveSlot = (byte)item;
		Flags.SaveSettings();
		Flags.loadData((byte)item);
		GetNode<Load>("/root/Load").LoadScene("uid://et0uuyltq600", true);
	}

	private void _on_eye_pressed()
	{
		if (loading == false)
		{
			MainOptionsContainer.Visible = false;
			AudioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
			CameraAnimations.Play("move_to_settings");
		}
	}

	private void _on_tutorial_pressed()
	{
		if (loading == false)
		{
			AudioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
			MainOptionsContainer.Visible = false;
			CameraAnimations.Play("move_to_tutorial");
		}
	}

	private void _on_back_pressed()
	{
		CameraAnimations.PlayBackwards("move_to_tutorial");
		backwards = true;
		GetNode<Control>("Suv/TutorialBackButton").Visible = false;
		AudioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
	}

	private void _on_save_slot_selected(int item)
	{
		// Data is reset and reloaded only when a different slot is picked; the same slot keeps
		// what is in memory.
		if (Flags.saveSlot != item)
		{
			Flags.ResetData();
			Flags.loadData((byte)item);
		}

		AudioManager.Play((int)AudioManager.Ids.TodayMewMew, 1.25f, 0, 1);
		Flags.saveSlot = (byte)item;

		Load load = GetNode<Load>("/root/Load");
		AudioManager.StopAll();
		canvas.Visible = false;
		// Without the Trapped flag the fixed scene loads; with it, play resumes in
		// GameManager.lastscene.
		if (Flags.array[(int)Flags.Saves.Trapped] == false)
		{
			load.LoadScene("uid://catiwfn1elcm3", true);
		}
		else  
		{
			load.LoadScene(GameManager.lastscene, true);
		}

		loading = true;
	}

	private void CancelLoadSlotPressed()
	{
		SaveContainer.Visible = false;
		MainContainer.Visible = true;
		AudioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 1);
	}

	private void _on_mouse_entered()
	{
		if (loading == false)
		{
			AudioManager.Play((int)AudioManager.Ids.MenuHover, 1, 0, 1);
		}
	}

	private void _on_options_back_pressed()
	{
		if (loading == false)
		{
			CameraAnimations.PlayBackwards("move_to_settings");
			backwards = true;
			GetNode<Control>("Suv/Options").Visible = false;
		}
	}

	private void _on_camera_animation_finished(string AnimName)
	{
		// The camera is back at its start only after a reverse animation, so the main buttons
		// return then.
		if (Cam.Position == InitCamPos)
		{
			MainOptionsContainer.Visible = true;
		}

		switch (AnimName)
		{
			case "move_to_tutorial":
				var back = GetNode<Control>("Suv/TutorialBackButton");
				// A forward finish toggles the panel; a reverse finish only clears the flag, since
				// the back handler already hid the panel.
				if (backwards == false)
				{
					back.Visible = !back.Visible;
				}
				backwards = false;
				break;
			case "move_to_settings":
				Control options = GetNode<Control>("Suv/Options");
				if (backwards == false)
				{
					options.Visible = !options.Visible;
				}
				backwards = false;
				break;
		}
	}
}
