/*
 * Resets the emotion state when the player enters the main area, then notifies the parent tutorial
 * node. It also shows a label only while the player is inside a sub-area.
 */
using Godot;

public partial class EmotionResetTutorial : Area3D
{
	[Export] private AudioStreamPlayer sfx;
	[Export] private Label3D label;
	private void _on_body_entered(Node3D body){
		if(body is player){
			GD.Print(EmotionManager.domEmotion);
			EmotionManager.resetEmotions();
			EmotionManager.npoints = 255;
			EmotionManager.domEmotion = EmotionManager.Emotion.None;
			sfx.Play();
			// Calls the parent's SleptInBed method by name, so the parent must define it.
			GetParent().Call(Tutorial.MethodName.SleptInBed);
		}
	}
	/// <summary>
	/// The label stays visible until the matching exit handler hides it.
	/// </summary>
	private void _on_subarea_body_entered(Node3D body){
		if(body is player){
			label.Visible = true;
		}
	}
	private void _on_subarea_body_exited(Node3D body){
		if(body is player){
			label.Visible = false;
		}
	}
}
