/*
 * Plays a dialogue scene: on ready it solos one music track, loads the line for key from a JSON
 * file and slides the portrait 258 pixels left over 3 seconds. When that slide ends, Start shows
 * the box and reveals the text one character per 0.065 seconds. Setting finished makes _Process
 * call Exit, which slides the portrait back over 5 seconds, then fades the music over 3 seconds
 * and frees the node.
 */
using Godot;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class luci : Control
{

	private RichTextLabel textbox;
	private byte lineNum;
	private bool finished;
	private TextureRect portrait;
	[Export] public string key;
    private NinePatchRect BOX;
    private AudioManager AudioManager;
    //METHODS
    public override void _Ready()
	{
		AudioManager = GetNode<AudioManager>("/root/AudioManager");
		AudioManager.solo((int)AudioManager.Ids.MusLuci, 0.5f);
		BOX = GetNode<NinePatchRect>("NinePatchRect");
		textbox = GetNode<RichTextLabel>("NinePatchRect/textbox");
		textbox.Text = getText();
		portrait = GetNode<TextureRect>("TextureRect");
		Tween tween = GetTree().CreateTween();
		tween.TweenProperty(portrait, "position", new Vector2(portrait.Position.X - 258, portrait.Position.Y), 3).SetTrans(Tween.TransitionType.Linear);
		tween.Finished += Start;

	}
	private void Start() {
		BOX.Visible = true;
		DisplayText();
	}
	private string getText()
	{
		using var file = FileAccess.Open("res://GameData/Dialogue/luci.json", FileAccess.ModeFlags.Read);
		string jsonText = file.GetAsText();
		Dictionary<string, string> dialogueData = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonText);
		// A key absent from the JSON makes the dictionary indexer throw KeyNotFoundException.
		return dialogueData[key];
	}

	private async void DisplayText()
	{
		textbox.VisibleCharacters = 0;

		while (textbox.VisibleCharacters < textbox.Text.Length)
		{
			textbox.VisibleCharacters += 1;
			await ToSignal(GetTree().CreateTimer(0.065f), "timeout");
		}

		finished = true;

	}

	private void Exit()
	{
		Tween tween = GetTree().CreateTween();
		tween.TweenProperty(portrait, "position", new Vector2(portrait.Position.X + 258, portrait.Position.Y), 5).SetTrans(Tween.TransitionType.Linear);
		tween.Finished += CleanUp;
	}
	private void CleanUp()
	{
		AudioManager.Stop((int)AudioManager.Ids.MusLuci, 3.0f);
		QueueFree();
	}


	public override void _Process(double delta)
	{
		if (finished == true) // if used text
		{
			// Cleared before Exit so the exit tween is started only once.
			finished = false;
			Exit();
		}
	}
}
