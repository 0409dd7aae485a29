/*
 * A player entering with the Moneybag ability is switched back to Pickup; the area then plays a
 * sound and shows the exported Emerod node.
 */
using Godot;

/// <summary>
/// Resets level once all items collected.
/// </summary>
public partial class MoneyGoal : Area3D
{
	[Export] private Emerod em;

	private void _on_body_entered(Godot.Node body)
	{
		if (body is player)
		{
			player p = (player)body;

			if (p.Equip.activeability == Ability.Equip.Moneybag)
			{
				p.Equip.activeability = Ability.Equip.Pickup;
				p.Equip.RefreshAbility();
				GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.City.MonagainerLeon);
				em.Visible = true;
			}
		}
	}
}
