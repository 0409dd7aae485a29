/*
 * A spinning pickup: when a Player-group body or a mounted Vehicle or CarVehicle enters it, it
 * plays the collect sound, tells the GameManager singleton and frees itself.
 */
using Godot;

public partial class Coin : Area3D {
    private GameManager gameManager;
    private AudioManager audio;
    public override void _Ready() {
        gameManager = GetNode<GameManager>("/root/GameManager");
        audio = GetNode<AudioManager>("/root/AudioManager");
    }
    /// <summary>
    /// Turns about 3 degrees (0.0524 rad) each frame, ignoring delta, so the spin speed follows the
    /// frame rate.
    /// </summary>
    public override void _Process(double delta) => RotateY(0.05235988f);
    private void _on_body_entered(Node3D body) {
        if (body.IsInGroup("Player")) {
            if (player.hp < 3) player.hp++;
            audio.Play((int)AudioManager.Ids.col, 1f, 0f, -15f);
            gameManager.AddCol();
            QueueFree(); 
        } else if (body is Vehicle v) {
            if (v.mounted) {
                audio.Play((int)AudioManager.Ids.col, 1f, 0f, -15f);
                gameManager.AddCol();
                QueueFree(); 
            }
        } else if (body is CarVehicle c) {
            if (c.mounted) {
                audio.Play((int)AudioManager.Ids.col, 1f, 0f, -15f);
                gameManager.AddCol();
                QueueFree(); 
            }
        }
    }
}
