/*
 * Runs the title screen: on ready it dresses the menu cat in the saved skin and cosmetics, starts
 * the menu music and gives the background its own copy of its shader material. Each physics tick
 * then shifts the background hue at random intervals and shows the multiplayer client's state in
 * the status label. The button handlers play menu sounds and switch scenes, and the loading flag
 * set by Begin blocks the later menu actions.
 */
using Godot;
using System;

public partial class Title : Godot.Control
{
	private AudioManager AudioManager;
	private TextureRect bg;
	bool loading;
	/// <summary>
	/// Physics ticks left before the next hue step; the first step comes after 50 ticks.
	/// </summary>
	byte i = 50;
	float rand_hue;
	private CanvasLayer canvas;
	SubViewport idiot;
	MeshInstance3D menucat;
	RichTextLabel status;
	public override void _Ready()
	{
		// With a joypad connected, Begin gets focus so a controller can navigate the menu.
		if(Input.GetConnectedJoypads().Count > 0)
		{
			GetNode<Control>("Suv/VBoxContainer/Begin").GrabFocus();
		}
		menucat = GetNodeOrNull<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
			var Mat = (StandardMaterial3D)menucat.GetActiveMaterial(0);
			Mat.AlbedoTexture = ResourceLoader.Load<Texture2D>(GameManager.skinsArray[GameManager.currSkin]);
		canvas = GetNode<CanvasLayer>("Suv");
		bg = GetNode<TextureRect>("Suv/Background");
		AudioManager = GetNode<AudioManager>("/root/AudioManager");
		AudioManager.StopAll();
		AudioManager.Play((int)AudioManager.Ids.MusMenu,1f,0);
		GetNode<Hat>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D/hat").SwapHat(GameManager.CosmeticIds[0],true);
		GetNode<CosmeticParticles>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D3/Cosmetic").SwapParticle(GameManager.CosmeticIds[1],true);
		GetNode<Glasses>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D4/glasses").SwapGlasses(GameManager.CosmeticIds[2],true);
		// A deep copy, so the hue changes touch only this node and not a resource shared
		// elsewhere.
		bg.Material = (ShaderMaterial)bg.Material.Duplicate(true);
		status = GetNode<RichTextLabel>("Suv/Status");
		
	}
	void _on_begin_pressed()
	{
		// Ignored while a scene is already loading or the client is still pending.
		if (!loading && !KaiMultiplayer.client.IsPending)
		{
			canvas.Visible = false;
			if (KaiMultiplayer.client.IsConnected)
			{
				GameManager.offline = false;
			}
			AudioManager.Play((int)AudioManager.Ids.MenuSelect,1f,0);
			var load = GetNode<Load>("/root/Load");
			AudioManager.StopAll();
			// With the Trapped flag set, the game resumes the last scene instead of the fixed
			// start scene.
			if(Flags.array[(int)Flags.Saves.Trapped])
			{
				load.LoadScene(GameManager.lastscene,true);
			}
			else
			{
				load.LoadScene("uid://catiwfn1elcm3",true);
			}
			loading = true;
		}
	}
	public override void _PhysicsProcess(double delta)
	{
		if(i > 0)
		{
			i--;
		}
		else
		{
			ShaderMaterial material = (ShaderMaterial)bg.Material;
			// Hue rises 0, 0.05, 0.10… and wraps to 0 once it reaches 1.
			if(rand_hue < 1f)
			{
				rand_hue += 0.05f;
			}
			else
			{
				rand_hue = 0;
			}
				material.SetShaderParameter("Shift_Hue",rand_hue);
			bg.Material = material;
			// The next step waits a random 25 to 50 ticks.
			i = (byte)GD.RandRange(25,50);
		}
		// Connecting is checked before connected, and the rejection reasons come last.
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
			// Any reason other than 0 or 1 leaves the previous status text in place.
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
	void _on_eye_pressed()
	{
		if(!loading)
		{
			AudioManager.Play((int)AudioManager.Ids.MenuSelect,1f,0);
			GetTree().ChangeSceneToFile("uid://bex0pj3mns8qw");
		}
	}
	void _on_tutorial_pressed()
	{
		if(!loading)
		{
			AudioManager.Play((int)AudioManager.Ids.MenuSelect,1f,0);
			GetNode<TextureRect>("Suv/TutorialGraphic").Visible = true;
		}
	}
	void _on_back_pressed()
	{
		GetNode<TextureRect>("Suv/TutorialGraphic").Visible = false;
	}
	void _on_mouse_entered()
	{
		if(!loading)
		{
			AudioManager.Play((int)AudioManager.Ids.MenuHover,1f,0);
		}
	}
}
