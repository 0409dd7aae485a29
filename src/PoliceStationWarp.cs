/*
 * On contact while visible, moves the player into the station interior, shows the interior and
 * frees this node, so it fires once.
 */
using Godot;

public partial class PoliceStationWarp : MeshInstance3D
{
	private void _on_body_entered(Node body)
	{
		if (body is player p && Visible)
		{
			AudioManager audio = GetNode<AudioManager>("/root/AudioManager");
			audio.Play((int)AudioManager.Ids.Laugh);
			p.GlobalPosition = new Vector3(-151, 339.38f, 2041);
			p.SetVelocity(Vector3.Zero);
			// Reapplies the player's current camera rotation after the teleport.
			p.rotateCamera(p.getCamRotation());
			interiorstation.Visible = true;
			QueueFree();
		}
	}
	[Export] private Node3D interiorstation;
}
