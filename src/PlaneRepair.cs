/*
 * When a Cog-group body enters, it is freed and the scene's CatPilot is replaced by the local
 * CatPilot2. After a four-second wait, the plane plays its engine sound, tilts, flies to a fixed
 * point, reveals the Emerod shard and frees itself.
 */
using Godot;
using System;

public partial class PlaneRepair : Node3D
{
	async void _on_body_entered(Node body)
	{
		if (body.IsInGroup("Cog"))
		{
			body.QueueFree();
			var AudioManager = GetNode<AudioManager>("/root/AudioManager");
			GetNode<Node3D>("CatPilot2").Visible = true;
			GetTree().CurrentScene.GetNode<Node3D>("Entities/CatPilot").QueueFree();
			await ToSignal(GetTree().CreateTimer(4), SceneTreeTimer.SignalName.Timeout);
			AudioManager.Play((int)AudioManager.Ids.Engine);
			var tween = GetTree().CreateTween();
			tween.TweenProperty(this, "rotation_degrees", new Vector3(0, 0, 30), 2);
			// Each await lets the tilt finish before the flight tween starts, so the two motions
			// run one after another.
			await ToSignal(tween, Tween.SignalName.Finished);
			tween = GetTree().CreateTween();
			tween.TweenProperty(this, "position", new Vector3(364, 226, -41), 4);
			await ToSignal(tween, Tween.SignalName.Finished);
			AudioManager.Play((int)AudioManager.Ids.Success);
			GetTree().CurrentScene.GetNode<Node3D>("Shards/Emerod").Visible = true;
			QueueFree();
			AudioManager = null;
		}
	}
}
