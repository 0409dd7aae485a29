/*
 * Touching toggles this hat on the player, clearing the slot to 0 when it is already worn.
 */
using Godot;

public partial class HatPickup : Area3D
{
	[Export] private Hat.Hats hat;
	private void _on_body_entered(Node body)
	{
		if (body is player)
		{
			player p = body as player;
			if (GameManager.CosmeticIds[0] != (byte)hat)
			{
				p.hat.SwapHat((byte)hat, true);
			}
			else { 
			p.hat.SwapHat(0, true);
			}
		}
	}

}
