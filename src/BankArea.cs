/*
 * Fires once, for the first player body to enter: that player gets the moneybag ability, the bag
 * and siren sounds play, and the police-group cats turn hostile.
 */
using Godot;

public partial class BankArea : Area3D
{
	private bool done = false;
    private void _on_body_entered(Node body)
    {
        if (body is player && !done)
        {
            var user = (player)body;
            user.Equip.activeability = Ability.Equip.Moneybag;
            user.Equip.RefreshAbility();
            var audio = GetNode<AudioManager>("/root/AudioManager");
            audio.Play((int)AudioManager.Ids.YouHaveTheBag, 1f, 0, 1);
            audio.Play((int)AudioManager.Ids.PoliceSiren, 1f, 0, 1);
            
            foreach (var npc in GetTree().GetNodesInGroup("police"))
            {
            	// Group members that are not CuCatNPC are skipped and left unchanged.
            	if (npc is CuCatNPC)
            	{
                    var cat = npc as CuCatNPC;
                    cat.speed = 9f;
                    cat.GoHostile(1f);
            	}
            }
            done = true;
        }
    }
}
