/*
 * Runs a capture-the-flag round. Pickup, beat and capture calls record who holds the flag. Each
 * physics frame uses that state to choose the AI's target, and shows a message texture while the
 * countdown is above zero. Each capture spawns a new flag at the start position of the first flag.
 */
using Godot;

public partial class CtfManager : Node3D
{
	private CTFAI ai;
	public FlagPickup flag;
	private player player;
	private bool playahasflag=false;
	private bool aihasflag=false;
	/// <summary>
	/// Start position of the scene's first flag; every respawned flag is placed here.
	/// </summary>
	private Vector3 flaginitpos;
	public bool started=false;
	private Area3D aigoal;
	public byte playerscore=0;
	public byte aiscore=0;
	/// <summary>
	/// Physics frames left to show the message image. Being a byte, it cannot exceed 255.
	/// </summary>
	public byte timer=0;
	public bool good=false;
	private TextureRect gk;
	public override void _Ready()
	{
		gk = GetNode<TextureRect>("/root/ctf/UserInterface/GoodKitties");
		aigoal = GetNode<Area3D>("AiGoal");
		ai = GetNode<CTFAI>("CTFAI");
		flag = GetNode<FlagPickup>("FlagPickup");
		flaginitpos = flag.Position;
		player = (player)GetTree().GetFirstNodeInGroup("Player");
	}
	/// <summary>
	/// Tracks the given flag and subscribes to its pickup events, which set the holder flags below.
	/// </summary>
	public void newFlag(FlagPickup pickup){
		flag = pickup;
		flag.PlayerPickedUp+=_on_player_picked_up;
		flag.AiPickedUp += _on_ai_picked_up;
	}
	private void _on_ai_picked_up(){
		aihasflag=true;
	}
	private void _on_player_picked_up(){
		playahasflag=true;
	}
	public void PlayerBeat(){
		playahasflag=false;
		}
	public void AiBeat(){
		aihasflag=false;
	}
	public void playacapped(){
		playahasflag=false;
		addFlag();
	}
	public void aicapped(){
		aihasflag=false;
		addFlag();
	}
	private void addFlag(){
		FlagPickup newflag = GD.Load<PackedScene>("uid://dv6dbol3gc3wx").Instantiate<FlagPickup>();
		newflag.Position = flaginitpos;
		newFlag(newflag);
		AddChild(newflag);
	}
	private void _on_area_3d_body_entered(Node3D body)
	{
		if(body.IsInGroup("Player")){
			started=true;
		}
	}
	public override void _PhysicsProcess(double delta)
	{
		if(started){
		if(playahasflag)
			ai.UpdateTarget(player.Position);
		else if(!aihasflag)
			ai.UpdateTarget(flag.Position);
		// This runs after the first branch, so the AI heads to its goal while it holds the flag,
		// even if playahasflag is also true.
		if(aihasflag)
			ai.UpdateTarget(aigoal.Position);
		}
		else
			ai.UpdateTarget(ai.Position);

		if(timer>0){
		if(good){
			gk.Visible=true;
			gk.Texture =GD.Load<Texture2D>("uid://dgltwq05cehnq");
		}
		if(!good){
			gk.Visible=true;
			gk.Texture =GD.Load<Texture2D>("uid://cvth2kvdnk2a1");
		}
		// For example, a timer of 60 keeps the image up for 60 physics frames and then hides it.
		timer--;
		}
		else{
			gk.Visible=false;
		}
	}
}
