using Godot;
using static Flags;

public partial class Warp : Area3D
{
	[Export] public string path;
	[Export] Flags.Saves flag;
	[Export] byte warppos;
	[Export] public bool locked;

	AudioManager Audio;
	bool warping;


	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		tryUnlock();
	}

	private void _on_body_entered(Node3D body)
	{
		// An empty path makes the zone inert; so does a load that is still running.
		if (!Visible || path == string.Empty || warping || Load.loading || !body.IsInGroup("Player")) return;
		if (!locked)
		{
			if (!array[(ushort)flag])
			{
				array[(ushort)flag] = true;
			}
			if (!GameManager.debug)
			{
				SaveData();
			}
			// Set before loading so further body entries during the transition return early.
			warping = true;
			GameManager.warppos = warppos;
			var load = GetNode<Load>("/root/Load");
			load.LoadScene(path, true);
		}
		else
		{
			Audio.Play((int)AudioManager.Ids.ButtonNo, 1f, 0f, 1f);
		}
	}

	public virtual void tryUnlock()
	{
		
	}
}
