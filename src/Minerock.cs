/*
 * Each mine call plays a rock sound; the first three hits lower hp from 3 to 0, and the fourth
 * frees the rock.
 */
using Godot;

public partial class Minerock : StaticBody3D
{
	private byte hp = 3;
	private AudioManager audio;
	public override void _Ready()
	{
		audio = GetNode<AudioManager>("/root/AudioManager");
	}
	public void mine()
	{
		if (hp > 0)
		{
			audio.Play((int)AudioManager.Ids.Rock, 1, 0, 1);
			hp--;
		}
		else
		{
			audio.Play((int)AudioManager.Ids.Rock, 1, 0, 1);
			cleanUp();
		}
	}
	/// <summary>
	/// Subclasses can override this to change what happens on the final hit.
	/// </summary>
	protected virtual void cleanUp() { QueueFree(); }
}
