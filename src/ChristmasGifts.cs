/*
 * Counts gift-group bodies inside the area; at five or more it reveals the room door, plays a
 * laugh and shows an image.
 */
using Godot;

public partial class ChristmasGifts : Area3D
{
    private byte giftcount = 0;
    private void _on_body_entered(Node3D Body)
    {
        if(Body.IsInGroup("Gift"))
        giftcount++;
        // This repeats for every further gift that enters, so a sixth gift triggers it again.
        if(giftcount >= 5 && Body.IsInGroup("Gift"))
        {
            GetNode<Node3D>("/root/HolidayTown/RoomEnterDoor").Visible = true;
            GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Laugh, 1, 0, 1);
            GameUI.showImg("uid://baevlb66cyp63", 3000);
        }
    }
    private void _on_body_exited(Node3D Body) 
    {
        if(Body.IsInGroup("Gift"))
        giftcount--;
    }
}
