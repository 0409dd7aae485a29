/*
 * Copies the six emotion levels from EmotionManager into progress bars whenever this panel's
 * visibility changes; its button hides the panel and shows the sibling PauseMenu.
 */
using Godot;
public partial class Status : NinePatchRect
{
	[Export]
	private ProgressBar None;
	[Export]
	private ProgressBar Happy;
	[Export]
	private ProgressBar Stress;
	[Export]
	private ProgressBar Zeal;
	[Export]
	private ProgressBar Love;
	[Export]
	private ProgressBar Anger;
	private void _on_visibility_changed()
	{
		None.Value = EmotionManager.npoints;
		Happy.Value = EmotionManager.hpoints;
		Stress.Value = EmotionManager.spoints;
		Zeal.Value = EmotionManager.zpoints;
		Anger.Value = EmotionManager.apoints;
		Love.Value = EmotionManager.lpoints;
	}

	private void _on_button_pressed()
	{
		Visible = false;
		GetParent().GetNode<Control>("PauseMenu").Visible = true;
	}
}
