/*
 * Makes a mirror by putting a second camera at the player's camera position reflected across the
 * mirror's Z or X plane, facing back, while keeping the SubViewport at the window size divided by
 * 1.25.
 */
using Godot;
using System;

public partial class Mirror : MeshInstance3D
{
	[Export] private Camera3D MirrorCam;
	[Export] private bool mirrorz=true;
	private player playa;

	public override void _Ready()
	{
		GetViewport().SizeChanged += vpchanged;
		// For example, a 1920x1080 window gives 1536x864.
		GetNode<SubViewport>("SubViewport").Size = (Vector2I)((Vector2)GetWindow().Size / 1.25f);
		playa = GetTree().GetFirstNodeInGroup("Player") as player;
		base._Ready();
	}

	void vpchanged()
	{
		GetNode<SubViewport>("SubViewport").Size = (Vector2I)((Vector2)GetWindow().Size / 1.25f);
	}
	
	public override void _Process(double delta)
	{
		Vector3 campos =  playa.GetCamPos();
		float opray = campos.Z - GlobalPosition.Z*2f;
		float adjray = campos.X - GlobalPosition.X*2f;
		float mirrorRot = Rotation.Y;
		if (mirrorz)
		{
			// Minus opray equals 2*mirror Z minus camera Z, so a mirror at z=5 and a camera at z=2
			// give z=8.
			MirrorCam.GlobalPosition = new Vector3(campos.X,campos.Y, -opray) ;
		}
		else
		{
			MirrorCam.GlobalPosition = new Vector3(-adjray,campos.Y, campos.Z) ;
		}
		float camRotY = playa.getCamRotation().Y;
		// A positive yaw of 0.5 gives π−0.5 ≈ 2.64 before twice the mirror's own yaw is added.
		if (camRotY > 0)
		{
			MirrorCam.Rotation =new Vector3(playa.getCamRotation().X,(float)Math.Abs(camRotY-Math.PI)+mirrorRot*2f,MirrorCam.Rotation.Z);
		}
		else
		{
			MirrorCam.Rotation = new Vector3(playa.getCamRotation().X, -(float)Math.Abs(camRotY+Math.PI)+mirrorRot *2f,MirrorCam.Rotation.Z);
		}
	}
}
