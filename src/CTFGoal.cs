/*
 * Scores flag captures that reach this goal area and ends the round when a score limit is met. A
 * player carrying the flag scores for the player side unless AiGoal is set, in which case the
 * capture counts for the AI. An AI carrying a flag always scores for the AI. Each physics frame
 * checks three end conditions in order, and each one clears the manager's started flag and both
 * scores before refreshing the shared score label.
 */
using Godot;
using System;

public partial class CTFGoal : Area3D
{
	/*
	 * 
	 * goal onready
	 * on area enter
	 * if player = player add score
	 * 
	 * 
	 * 
	 */
	[Export] bool AiGoal = false;
	CtfManager m;
	Label3D Scorelabel;
	public override void _Ready()
	{
		Scorelabel = GetNode<Label3D>("/root/ctf/CtfManager/Score/ScoreLabel");
		m = GetParent<CtfManager>();
		updateScore();
	}
	void updateScore(){
		// Away shows the player score and Home shows the AI score.
		Scorelabel.Text = "Score:\nAway:" + m.playerscore + "       Home:" + m.aiscore;
	}
	void _on_body_entered(Node3D body)
	{
		
		if(body.IsInGroup("Player")){
			  player p = (player)body;
			 if(p.Equip.activeability == Ability.Equip.Flag){
				 playerScore(p);
				// This runs after playerScore has already set the ability back to Pickup.
				p.Equip.RefreshAbility();
			 }
		}else
		if(body.IsInGroup("CtfAI")){
			CTFAI ai = (CTFAI)body;
			if(ai.hasflag == true){
				aiScore(ai);
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if(m.playerscore == 5){
			// The boss is revealed only while the CtfEmerod save flag is unset, but the scores
			// reset either way.
			if(Flags.array[(int)Flags.Saves.CtfEmerod] == false){
				Emerod boss = GetNode<Emerod>("/root/ctf/Shards/Emerod");
				boss.Visible = true;
			}
			m.started = false;
			m.playerscore = 0;
			m.aiscore = 0;
			updateScore();
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Success, 1f, 0, 1f);
		}

		if(m.aiscore == 5){
			m.started = false;
			m.playerscore = 0;
			m.aiscore = 0;
			updateScore();
		}

		// A 4 to 2 finish ends the round too.
		if(m.aiscore == 4 && m.playerscore == 2){
			// The door and sound appear only while the CtfRoom save flag is unset.
			if(Flags.array[(int)Flags.Saves.CtfRoom] == false){
				AudioManager a = GetNode<AudioManager>("/root/AudioManager");
				a.Play((int)AudioManager.Ids.WeirdAmb2, 1f, 0, 1f);
				var door = GetNode<RoomEnterDoor>("/root/ctf/RoomEnterDoor");
				door.Visible = true;
			}
				m.started = false;
				m.playerscore = 0;
				m.aiscore = 0;
				updateScore();
		}
	}

	void playerScore(player player){
		
		if (AiGoal == false){
				m.playerscore += 1;
				m.good = true;
				m.timer = 200;
				player.Equip.activeability = Ability.Equip.Pickup;
				AudioManager a = GetNode<AudioManager>("/root/AudioManager");
				a.Play((int)AudioManager.Ids.FlagCaptured, 1f, 0, 1f);
				a.Play((int)AudioManager.Ids.Clapping, 1f, 0, 1f);
				m.playacapped();
			}else{
				m.aiscore += 1;
				m.good = false;
				m.timer = 200;
				GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Booyousuck, 1f, 0, 1f);
				player.Equip.activeability = Ability.Equip.Pickup;
				m.playacapped();
			}
			updateScore();
	}

	void aiScore(CTFAI ai){
		GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Booyousuck, 1f, 0, 1f);
				m.aiscore += 1;
				m.good = false;
				m.timer = 200;
				// Clearing hasflag stops this opponent from scoring again until it carries a flag
				// once more.
				ai.hasflag = false;
				m.aicapped();
				updateScore();
	}
}
