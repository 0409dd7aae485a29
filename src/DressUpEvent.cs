/*
 * Runs a one-time scare: if the player was in range when this notifier came into view and it then
 * stays on screen over 30 seconds, audio is cut, an overlay and a figure flash for five seconds,
 * then a laugh plays and the shard appears.
 */
using Godot;
using System;

public partial class DressUpEvent : VisibleOnScreenNotifier3D
{
	[Export] private  EmotionEvents eEvents;
	private bool count;
	private bool done;
	private float currentT;
	private Node3D p;
	public override void _Ready()
	{
		p = GetTree().GetFirstNodeInGroup("Player") as Node3D;
		// Skips the whole event once the save flag is set.
		if(Flags.array[(int)Flags.Saves.DressupEmerod]){ QueueFree(); }
	}
	void _on_screen_entered()
	{
		if(!done)
		{
		// Range is checked only at the moment of entering view; 201 squared is about 14.2 units.
		if (p.GlobalPosition.DistanceSquaredTo(GlobalPosition) < 201f)
		{
			count = true;
		}
		}
	}
	void _on_screen_exited()
	{
		count = false;
		// Looking away restarts the wait from zero.
		currentT = 0f;
	}
	public override void _PhysicsProcess(double delta)
	{
		if (count)
		{
			currentT += (float)delta;
		}
		if (currentT > 30f && done == false)
		{
			DoEvent();
			count = false;
			done = true;
		}
	}
	async void DoEvent()
	{
		AudioManager a = GetNode<AudioManager>("/root/AudioManager");
		Node scene = GetTree().CurrentScene;
		a.StopAll();
		scene.GetNode<ColorRect>("UserInterface/ColorRect2").Visible = true;
		a.Play((int)AudioManager.Ids.Static, 1, 0, 1);
		scene.GetNode<Node3D>("EmotionEvents/Skin").Visible = true;
		// This timer keeps running even while the tree is paused.
		await ToSignal(GetTree().CreateTimer(5, true, false, false), SceneTreeTimer.SignalName.Timeout);
		scene.GetNode<ColorRect>("UserInterface/ColorRect2").Visible = false;
		a.StopAll();
		a.Play((int)AudioManager.Ids.DemonLaugh, 1, 0, 1);
		await ToSignal(GetTree().CreateTimer(3, true, false, false), SceneTreeTimer.SignalName.Timeout);
		a.Play((int)AudioManager.Ids.dressup, 1, 0, 1);
		scene.GetNode<Node3D>("Shards/Emerod").Visible = true;
	}
}
