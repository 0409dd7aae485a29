/*
 * Grants an ability when the player touches this area, saves progress, optionally opens a dialog
 * box using key, then frees itself; _Ready applies the chosen mesh and scale and also runs in the
 * editor.
 */
using Godot;
using System;

[Tool]
public partial class AbilityPickup : Area3D
{
	[Export]
	private Ability.Equip whichability;
	[Export] private Mesh ablmodel;
	[Export] private string key = string.Empty;
	[Export] private float model_scale = 1.0f;
	[Export]
	private bool refresh { get => true; set => _Ready(); }
	private PackedScene dialogbox;
	private CanvasLayer canvas;
	private MeshInstance3D Mesh;

	public override void _Ready()
	{
		// A pickup of a tool already owned is freed, so touching it cannot add the tool twice.
		if (!Engine.IsEditorHint() && Ability.unlocked.Contains(whichability))
		{
			QueueFree();
		}

		Mesh = GetNode<MeshInstance3D>("MeshInstance3D");
		if (ablmodel != null)
			Mesh.Mesh = ablmodel;
		Mesh.Scale = Vector3.One * model_scale;

		dialogbox = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste");
		canvas = GetNodeOrNull<CanvasLayer>("%UserInterface");
	}

	public override void _PhysicsProcess(double delta)
	{
		Mesh.RotateY(0.05235988f);
	}

	private void _on_body_entered(Node body)
	{
		if (body is player)
		{
			Ability.unlocked.Add(whichability);
			Flags.SaveData();

			// An empty key grants the ability without showing any dialog.
			if (key != string.Empty)
			{
				var box = dialogbox.Instantiate<DialogBox>();
				box.key = key;
				canvas.AddChild(box);
			}

			QueueFree();
		}
	}
}
