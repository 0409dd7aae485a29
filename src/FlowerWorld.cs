/*
 * Level script that detaches a reveal node and an NPC at startup and reattaches each when its
 * trigger fires. It counts gifts, showing a shard on the fifth, and keeps turning the sky every
 * physics tick.
 */
using Godot;
using System;

public partial class FlowerWorld : levelinit
{
	byte gifts = 0;
	const byte reqgifts = 5;
    private Godot.Environment env;
	private Node NPC;
	private Node3D reveal;
	private bool revealed;
	private AudioManager Audio;
	void _on_gift_recieved()
    {
		gifts += 1;
		Audio.Play((int)AudioManager.Ids.Whistle, 1);
		
		// Equality, not >=, so only the fifth gift reaches the success branch; any later gift
		// plays HappyYay.
		if (gifts == reqgifts)
		{
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.Success, 1.05f);
			GetNode<Node3D>("Shards/Emerod").Visible = true;
		} else
		{
			GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Ids.HappyYay, 0.8f);
		}

	}

	public override void _Ready()
	{
		base._Ready();
        Audio = GetNode<AudioManager>("/root/AudioManager");
		reveal = GetNode<Node3D>("NavigationRegion3D/Building/Reveal");
		// Still held in reveal after detaching, so RoomNPCTrigger can re-add it.
		GetNode<Node>("NavigationRegion3D/Building").RemoveChild(reveal);
        env = GetNode<WorldEnvironment>("Environment/WorldEnvironment").Environment;
        NPC = GetNode<Node>("Entities/CuCatNPC");
		GetNode<Node>("Entities").RemoveChild(NPC);
	}
    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);
        // spin stuf
        Vector3 currentRotation = env.SkyRotation;
        if (currentRotation.Y < 360)
        {
            // Adds delta times two each tick: sixty ticks of 1/60 second add 2 per second.
            currentRotation.Y += (float)delta * 2f;
        }
        env.SkyRotation = currentRotation;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Nodes still held apart when the level is left go with it.
        if (!revealed) reveal.QueueFree();
        // A parent exists only after FlowerWorldCreatureKilled re-added the NPC.
        if (NPC.GetParent() == null) NPC.QueueFree();
    }

    private void FlowerWorldCreatureKilled()
	{
		GetNode<Node>("Entities").AddChild(NPC);
		a.Play((int)AudioManager.Ids.Crying, 3);
	}
	private void RoomNPCTrigger()
	{
		// The flag keeps reveal from being added a second time.
		if (!revealed)
		{
			GetNode<Node>("NavigationRegion3D/Building").AddChild(reveal);
            revealed = true;
			GetNode<Node3D>("NavigationRegion3D/Building/RoomEnterDoor").Visible = true;
        }
		
	}
}
