/*
 * A player touching the water plays a splash and makes the linked pit eligible.
 */
using Godot;

public partial class CaveSacredWaterArea : Area3D
{
	[Export]
	private CavePitArea CavePit;
	private void _on_body_entered(Node body){
		if (body is player) {
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Splosh,0.75f);
			CavePit.playereligable = true;
		}
	}
}
