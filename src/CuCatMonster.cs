/*
 * Enemy that moves toward sounds reported by the global AudioManager, picks walk or idle
 * animations from its motion, and raises CaughtPlayer when a Player-group body enters its attack
 * area.
 */
using Godot;

public partial class CuCatMonster : Enemy
{
	[Export]
	AnimationPlayer Animatior;
	AudioManager Audio;
	/// <summary>
	/// Stays true after the first catch, so CaughtPlayer is emitted at most once per instance.
	/// </summary>
	bool jumpscared;
	[Signal]
	public delegate void CaughtPlayerEventHandler();
	public override void _Ready()
	{
		base._Ready();
		Audio=GetNode<AudioManager>("/root/AudioManager");
		// Every AudioAlert raised anywhere is routed to NavigateTo, so the monster heads toward
		// sounds.
		Audio.AudioAlert += NavigateTo;
    }

	public override void deathAnim()
	{
		//nothing
	}

	public override void Animate()
	{
        if (Velocity != Vector3.Zero && hp > 0)
		{
            if (state == States.Wandering)
            {
                Animatior.SpeedScale = 1;
            }
			else
			{
                // The walk animation plays at half speed in every state but Wandering.
                Animatior.SpeedScale=.5f;
            }
            Animatior.Play("cu_cat_spine|Monsterwalk");
        }
		else
		{
			// Idle plays only when the player is out of range; this branch also covers a moving
			// monster with hp at or below zero.
			if (!playerinrange)
				Animatior.Play("cu_cat_spine|A_idle");
		}
	}

	public override void attackAnim()
	{
	}

	private void _on_attack_area_body_entered(Node3D Body)
	{
		GameManager.PrintDebug("wawa");
        if (Body.IsInGroup("Player") && !jumpscared)
		{
			EmitSignal(SignalName.CaughtPlayer);
			jumpscared = true;
        }
	}
}
