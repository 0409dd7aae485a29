/*
 * Keeps a texture progress bar showing the player's hp, updating it only when the player raises
 * its DamageTaken event.
 */
using Godot;

public partial class CsGameUi : GameUI
{
	private CSPlayer csplayer;
	private TextureProgressBar progressBar;

	public override void _Ready() {
		base._Ready();
		csplayer = playa as CSPlayer;
		progressBar = GetNode<TextureProgressBar>("HBoxContainer/CSHp");

		// Called once here so the bar shows the current hp before any damage arrives.
		UpdateUI();
		csplayer.DamageTaken += UpdateUI;
	}

	public override void _PhysicsProcess(double delta) {
		base._PhysicsProcess(delta);
	}

	private void UpdateUI() {
		progressBar.Value = csplayer.hp;
	}
}
