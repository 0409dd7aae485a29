/*
 * Sorts Soldier children into red and blue lists by their redteam flag, points every soldier at
 * the nearest member of the other list, and tracks both score counters. The counters are raised by
 * soldiers as they die, for example by TankEnemy. Each soldier's Died signal runs the score check
 * and then retargeting. Retargeting also reschedules itself on a tree timer. When a counter
 * reaches requiredscore, a win panel shows for three seconds, every non-player member is freed and
 * both lists are emptied. Scoring does nothing until a join method has put the player on a team.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class SoldierTeams : Node3D
{
	[Export]
	private Label bscorelabel, rscorelabel;

	[Export]
	private ProgressBar rprogress, bprogress;
	[Export]
	private Node3D show;
	[Export]
	private ushort requiredscore = 100;
	[Export]
	private int refreshinterval = 1;
	[Export]
	private Control RoyalWinShow;
	[Export]
	private Control RebelWinShow;
	private AudioManager Audio;
	public short rscore, bscore;
	private List<Node3D> RedTeam = new List<Node3D>();
	private List<Node3D> BlueTeam = new List<Node3D>();
	private player playa;
	[Export]
	private byte periodicupdatetime;
	public bool playerjoinedteam;

	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		playa = GetTree().GetFirstNodeInGroup("Player") as player;
		foreach (Node n in GetChildren())
		{
			if (n is Soldier a)
			{
				// Handlers run in subscription order, so each death checks the score before
				// targets are recomputed.
				a.Died += UpdateScore;
				a.Died += UpdateTargets;
				a.navigateinterval = refreshinterval;
				if (a.redteam)
				{
					RedTeam.Add(a);
				}
				else
				{
					BlueTeam.Add(a);
				}
			}
		}
		// UpdateTargets runs once right away so soldiers have targets before the first timer tick.
		SceneTreeTimer ti = GetTree().CreateTimer(periodicupdatetime);
		UpdateTargets();
		ti.Timeout += UpdateTargets;
	}
	public bool DoesRedTeamHavePlayer()
	{
		// The player is only added to a list by the join methods, so both of these checks return
		// false before joining.
		if (RedTeam.Contains(playa))
		{
			return (true);
		}
		return false;
	}
	public bool DoesBlueTeamHavePlayer()
	{
		if (BlueTeam.Contains(playa))
		{
			return (true);
		}
		return false;
	}
	private void UpdateScore()
	{
		// Before joining, neither the win check nor the bars and labels are updated.
		if (!playerjoinedteam)
		{
			return;
		}
		// The check is exact equality. With requiredscore 100, the 100th increment triggers it.
		// The short and ushort values are compared as ints.
		if (rscore == requiredscore)
		{
			if (RedTeam.Contains(playa))
			{
				Audio.Play((int)AudioManager.Ids.Success, 1f, 0, 1f);
				show.Visible = true;
			}
			else
			{
				Audio.Play((int)AudioManager.Ids.Booyousuck, 1f, 0, 1f);
			}

			RebelWinShow.Visible = true;
			GetTree().CreateTimer(3).Timeout += HideWinScreen;
			// The player node is kept and the lists are cleared, so later retargeting passes
			// iterate nothing.
			foreach (Node3D n in RedTeam)
			{
				if (!(n is player))
					n.QueueFree();
			}
			foreach (Node3D n in BlueTeam)
			{
				if (!(n is player))
					n.QueueFree();
			}
			RedTeam.Clear();
			BlueTeam.Clear();
		}
		// This check is independent of the red one above, so both can run in the same call.
		if (bscore == requiredscore)
		{
			if (BlueTeam.Contains(playa))
			{
				Audio.Play((int)AudioManager.Ids.Success, 1f, 0, 1f);
				show.Visible = true;
				GameUI.showImg("uid://cxe4def7x8y8h", 5000);
			}
			else
			{
				Audio.Play((int)AudioManager.Ids.Booyousuck, 1f, 0, 1f);

			}

			RoyalWinShow.Visible = true;
			GetTree().CreateTimer(3).Timeout += HideWinScreen2;
			foreach (Node3D n in RedTeam)
			{
				if (!(n is player))
					n.QueueFree();
			}
			foreach (Node3D n in BlueTeam)
			{
				if (!(n is player))
					n.QueueFree();
			}
			RedTeam.Clear();
			BlueTeam.Clear();
		}
		// The bars and labels are refreshed on every call, win or not.
		bprogress.Value = bscore;
		rprogress.Value = rscore;
		bscorelabel.Text = bscore.ToString();
		rscorelabel.Text = rscore.ToString();
	}

	private void UpdateTargets()
	{


		// Picks the nearest living enemy by squared distance; nearestDistance holds the best so far,
		// and nearest changes only when a strictly closer one appears. With an empty enemy list the
		// target becomes null.
		foreach (Node3D red in RedTeam)
		{
			if (red is Soldier a)
			{
				float distance = 9999999f;
				float nearestDistance = 9999999f;
				Node3D nearest = null;
				foreach (Node3D b in BlueTeam)
				{
					distance = nearestDistance;
					nearestDistance = Math.Min(red.Position.DistanceSquaredTo(b.Position), distance);
					if (distance > nearestDistance)
					{
						nearest = b;
					}
				}
				a.target = nearest;
			}
		}
		foreach (Node3D blue in BlueTeam)
		{
			if (blue is Soldier a)
			{
				float distance = 9999999f;
				float nearestDistance = 9999999f;
				Node3D nearest = null;
				foreach (Node3D red in RedTeam)
				{
					distance = nearestDistance;
					nearestDistance = Math.Min(blue.Position.DistanceSquaredTo(red.Position), distance);
					if (distance > nearestDistance)
					{
						nearest = red;
					}
				}
				a.target = nearest;
			}
		}

		// Scheduling the next run here keeps retargeting going every periodicupdatetime seconds.
		GetTree().CreateTimer(periodicupdatetime).Timeout += UpdateTargets;
	}

	//spawn player on team


	private void JoinTeamBlue()
	{
		if (playerjoinedteam)
		{
			return;
		}
		// Both joiner nodes are freed whichever side is chosen. If the player is invalid, the flag
		// stays false.
		GetNode<Node3D>("BlueJoiners").QueueFree();
		GetNode<Node3D>("RedJoiners").QueueFree();
		if (IsInstanceValid(playa))
		{
			BlueTeam.Add(playa);
			// Retargeting right away lets red soldiers select the player.
			UpdateTargets();
			playa.Position = new Vector3(0, -0.585f, 39);
			playa.rotateCamera(new Vector3(0, -180, 0));
			playerjoinedteam = true;
		}
	}
	private void JoinTeamRed()
	{
		if (playerjoinedteam)
		{
			return;
		}
		GetNode<Node3D>("BlueJoiners").QueueFree();
		GetNode<Node3D>("RedJoiners").QueueFree();
		if (IsInstanceValid(playa))
		{
			RedTeam.Add(playa);
			playa.Position = new Vector3(-84, -0.585f, 222);
			playa.rotateCamera(new Vector3(0, -15, 0));
			UpdateTargets();
			playerjoinedteam = true;
		}
	}

	/// <summary>
	/// Called by the three-second timer started in the red win branch.
	/// </summary>
	private void HideWinScreen()
	{
		RebelWinShow.Visible = false;
	}
	private void HideWinScreen2()
	{
		RoyalWinShow.Visible = false;
	}
}
