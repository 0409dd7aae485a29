using Godot;

public partial class ChildCounterArea : Area3D
{
	private byte kittencounter = 0;
	
	[Export]
	private Node3D show;
	
	// Add a boolean flag to track if the death sequence has already been triggered.
	private bool done = false;

	/// <summary>
	/// Playing backwards below fires this signal again; the done guard keeps the ending from
	/// repeating.
	/// </summary>
	private void _on_animation_finished(string animname)
	{
		// If the death sequence has already been triggered, do nothing.
		if (done)
		{
			return;
		}
		
		// Get the Decal node (not strictly needed unless you use it further)
		var _regionFeed = GetNode<Godot.Decal>("NavigationRegion3D/feed"); 
		
		// Destroy all kittens
		var _Kittens = GetTree().GetNodesInGroup("kittens");
		foreach (Node _node in _Kittens)
		{
			_node.QueueFree();
		}
		
		// Play the animation backwards
		var _animatior = GetNode<AnimationPlayer>("AnimationPlayer");
		_animatior.PlayBackwards("new_animation");
		
		// Show something in the level
		show.Visible = true;
		
		EmotionManager.increaseEmotion(EmotionManager.Emotion.Happy, 255);
		
		Flags.SetFlagTrue(Flags.Saves.KilledTheKittens);
		
		// Play a sound
		var _audioManager = (AudioManager)GetNode("/root/AudioManager");
		_audioManager.Play((int)AudioManager.Ids.flesh);
		_audioManager.Play((int)AudioManager.Ids.DemonLaugh);
		
		// Show the blood decal and hide the feed decal
		var _blood = GetNode<Godot.Decal>("blood");
		_blood.Visible = true;
		var _feed = GetNode<Godot.Decal>("feed");
		_feed.Visible = false;
		
		// Mark this flag as true so the code above doesn't run again.
		done = true;
	}
	
	/// <summary>
	/// Every body in the kittens group must be a DialogNPC, or this throws.
	/// </summary>
	private void _on_body_entered(Node3D body)
	{
		// Count a kitten when it enters the trigger.
		if (body.IsInGroup("kittens"))
		{
			// No longer follow
			(body as DialogNPC).follow =false;
			
			// Play an animation
			kittencounter++;
			// The entry that makes three kittens inside plays the animation, whose end triggers
			// the ending above.
			if (kittencounter == 3) 
			{ 
				
				var _animatior = GetNode<AnimationPlayer>("AnimationPlayer");
				_animatior.Play("new_animation");
			}
		}
	}
	
	private void _on_body_exited(Node3D body)
	{
		// Track kitten count when they leave the trigger.
		if (body.IsInGroup("kittens"))
		{
			// Following = true
			(body as DialogNPC).follow = true;
			// A byte, so an exit at zero without a counted entry wraps to 255.
			kittencounter--;
		}
	}
}
