/*
 * Opens a double door when a player enters the trigger and closes it on exit by playing both door
 * animations forward or backwards. After the second animation finishes, Unblock uses the closed
 * flag to enable or disable the blocking collider and play the matching sound. Then it removes its
 * own handler.
 */
using Godot;

[ScriptPath("res://Scripts/minor/doubledoor.cs")]
public partial class doubledoor : Node3D
{
    private AnimationPlayer Animation;
    private AnimationPlayer Animation2;
    private CollisionShape3D blocker;
    /// <summary>
    /// closed reflects the most recent trigger event, not the door's current pose; Unblock reads it
    /// only when the animation finishes.
    /// </summary>
    private bool closed = true;
    private AudioManager Audio;

    public override void _Ready()
    {
        Audio = GetNode<AudioManager>("/root/AudioManager");
        Animation = GetNode<AnimationPlayer>("AnimationPlayer");
        Animation2 = GetNode<AnimationPlayer>("AnimationPlayer2");
        blocker = GetNode<CollisionShape3D>("StaticBody3D/CollisionShape3D");
    }

    private void _on_open_trigger_body_entered(Node body)
    {
        if (body is player) {
            // Unblock is only subscribed when the first player is idle, so re-entering
            // mid-animation avoids a second handler. The already pending handler then applies the
            // newest closed value.
            if (!Animation.IsPlaying())
            {
                closed = false;
                Animation.Play("DoorAction_001");
                Animation2.Play("Door_001Action");
                Animation2.AnimationFinished += Unblock;
            }
            else
            {
                closed = false;
                Animation.Play("DoorAction_001");
                Animation2.Play("Door_001Action");

            }
        }
    }

    private void _on_open_trigger_body_exited(Node body)
    {
        if (body is player)
        {
            if (!Animation.IsPlaying())
            {
                closed = true;
                Animation.PlayBackwards("DoorAction_001");
                Animation2.PlayBackwards("Door_001Action");
                // Closing reverses the same animations, so the collider is re-enabled only once
                // the door has finished swinging shut.
                Animation2.AnimationFinished += Unblock;
            }
            else
            {
                closed = true;
                Animation.PlayBackwards("DoorAction_001");
                Animation2.PlayBackwards("Door_001Action");

            }
        }
    }

    private void Unblock(StringName animation)
    {

        if (!closed) {
            // An open door gets its collider disabled so the player can pass through.
            blocker.Disabled = true;
            Audio.Play((int)AudioManager.Ids.DoorOpen,1,0,1);
        }
        else { 
            blocker.Disabled = false;
            Audio.Play((int)AudioManager.Ids.DoorClose, 1, 0, 1);
        }


        // Unsubscribing here makes each handler fire only once, so unrelated later animation
        // finishes do not toggle the blocker.
        Animation2.AnimationFinished -= Unblock;
        
    }
}
