/*
 * Hands a flag to whichever body in the "Player" or "CtfAI" group is standing inside the area. The
 * enter and exit handlers only set presence flags and keep the body, and _Process polls those
 * flags each frame. After waitTime runs out, it plays a sound, gives the flag to the player's
 * equipment or the AI's hasflag, emits the matching signal and frees itself.
 */
using Godot;

public partial class FlagPickup : Area3D
{
	public int waitTime;
	
	[Signal]
	public delegate void PlayerPickedUpEventHandler();
	[Signal]
	public delegate void AiPickedUpEventHandler();
	private bool playain;
	private bool aiin;
	private player p;
	private CTFAI c;
	private void _on_body_entered(Node3D body)
	{
		if (body.IsInGroup("Player"))
		{
			playain = true;
			// The reference stays set after the body leaves, so only playain decides whether it is
			// used.
			p = (player)body;
		}
		else if (body.IsInGroup("CtfAI"))
		{
			aiin = true;
			c = (CTFAI)body;
		}
	}

	private void _on_body_exited(Node3D body)
	{
		if (body.IsInGroup("Player"))
		{
			playain = false;
		}
		else if (body.IsInGroup("CtfAI"))
		{
			aiin = false;
		}
	}
	

	public override void _Process(double delta)
	{
		// Counts frames rather than seconds because delta is ignored, so 30 waits about half a
		// second at 60 fps.
		if (waitTime > 0){ waitTime--; return;}
		// The player is checked first, so it wins if both are inside on the same frame.
		if (playain)
		{
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.FlagRecovered);
			p.Equip.activeability = Ability.Equip.Flag;
			p.Equip.RefreshAbility();
			EmitSignal(SignalName.PlayerPickedUp);
			this.QueueFree();
		}
		else if (aiin)
		{
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.FlagStolen);
			c.hasflag = true;
			EmitSignal(SignalName.AiPickedUp);
			this.QueueFree();
		}
	}
}
