/*
 * Resets the player's emotions on entering the area and reloads the current scene once the sound
 * effect finishes. A sub-area shows the label only while the player stands inside it.
 */
using Godot;

public partial class EmotionReset : Area3D
{
	[Export] private AudioStreamPlayer sfx;
	[Export] private Label3D label;
	void _on_body_entered(Node3D body)
	{
		if (body is player)
		{
			GD.Print(EmotionManager.domEmotion);
			// This only acts when an emotion dominates. Since the reset sets domEmotion to None,
			// entering again before the reload adds no second Finished handler.
			if (EmotionManager.domEmotion != EmotionManager.Emotion.None)
			{
				EmotionManager.resetEmotions();
				EmotionManager.npoints = 255;
				EmotionManager.domEmotion = EmotionManager.Emotion.None;
				sfx.Play();
				sfx.Finished += reload;
			}
		}
	}
	private void _on_subarea_body_entered(Node3D body)
	{
		
		if (body is player)
		{
			label.Visible = true;
		}
	}
	private void _on_subarea_body_exited(Node3D body)
	{
		if (body is player)
		{
			label.Visible = false;
		}
	}
	private void reload()
	{
		Load loader = GetNode<Load>("/root/Load");
		CanvasLayer ui = GetNode<CanvasLayer>("%UserInterface");
		ui.Visible = false;
		loader.LoadScene(GetTree().CurrentScene.SceneFilePath,true);
	}
}
