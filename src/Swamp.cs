/*
 * Swamp level that equips the flashlight on load and counts artifact props placed in a zone.
 */
using Godot;

public partial class Swamp : levelinit
{
	int ArtifactCount;
	const int MaxArtifactCount=5;
	public override void _Ready()
	{
		base._Ready();
        playa.Equip.activeability = Ability.Equip.Flashlight;
        playa.Equip.RefreshAbility();
    }

	public void Jumpscare()
	{
        // Input is disabled and the UI hidden first so the player can't act during the one-second
        // scream before the next scene loads.
        GameManager.hascontrol = false;
		GetNode<CanvasLayer>("%UserInterface").Visible = false;

		Load load = GetNode<Load>("/root/Load");
		GetNode<Camera3D>("Camera3D").MakeCurrent();
		GetNode<AnimationPlayer>("cucatmonster/AnimationPlayer").Play("cu_cat_spine|A_idle");
		// The gain passed is Mathf.LinearToDb(3), about 9.5 dB.
		a.Play((int)AudioManager.Ids.Scream6, .75f, 0, Mathf.LinearToDb(3)
			);
		GameManager.lastscene = "uid://cf2161kl43edt";
		// The Trapped flag and lastscene are set before the timer so they already hold when the
		// scene loads.
		Flags.SetFlagTrue(Flags.Saves.Trapped);
		GetTree().CreateTimer(1).Timeout += () => {
			load.LoadScene("uid://cf2161kl43edt", true);
		};
	}
	private void PropEntered(Node body)
	{
		if (body is Prop p && p.IsInGroup("SwampArtifact"))
		{
			// Paired with BodyExited, the count tracks artifacts currently inside, dropping when
			// one is taken out again.
			ArtifactCount++;
			a.Play((int)AudioManager.Ids.col, .85f,0,Mathf.LinearToDb(2));
			GameManager.PrintDebug("Artifact Count: "+ArtifactCount);
        }
    }
    private void BodyExited(Node body)
    {
        if (body is Prop p && p.IsInGroup("SwampArtifact"))
        {
            ArtifactCount--;
            a.Play((int)AudioManager.Ids.ButtonNo, .85f,0, Mathf.LinearToDb(6));
            GameManager.PrintDebug("Artifact Count: " + ArtifactCount);
        }
    }
}
