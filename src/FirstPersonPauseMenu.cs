/*
 * Pause menu button handlers: resume recaptures the mouse and unpauses, exit loads another scene
 * via the Load node, quit closes the game.
 */
using Godot;

public partial class FirstPersonPauseMenu : VBoxContainer
{
	private Load sm;
	
	public override void _Ready()
	{
		sm = GetNode<Load>("/root/Load");
	}
	
	private void _on_Resume_pressed()
	{
		Input.MouseMode = Input.MouseModeEnum.Captured;
		GetTree().Paused=false;
		Visible = false;
	}

	private void _on_ExitToMenu_pressed()
	{
		// The tree's pause flag outlives scene changes, so it is cleared first.
		GetTree().Paused = false;
		sm.LoadScene("uid://et0uuyltq600", true);
	}

	private void _on_Quit_pressed()
	{
		GetTree().Quit();
	}
}
