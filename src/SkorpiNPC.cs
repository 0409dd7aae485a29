/*
 * Plays Walk while the NPC moves and Rest otherwise, using an AnimationPlayer assigned in the
 * editor.
 */
using Godot;

public partial class SkorpiNPC : DialogNPC
{

		[Export]
		private AnimationPlayer Animation;
    protected override void Animate(){
        if(isMoving()){
          Animation.Play("Walk");  
        }else{
          Animation.Play("Rest");
        }
    }
}
