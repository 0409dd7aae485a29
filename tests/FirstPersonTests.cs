/*
 * These tests check the first-person player, its item bar, its inventory and its GUI. Start builds
 * a level with a grounded player and a GUI that holds a pause menu, and stores both in static
 * fields for the helpers. Key holds an action for a number of frames, and PickUp points the
 * grabber ray at a new prop and presses interact. Bar and Choose skip buttons that are queued for
 * deletion, because slots freed by a drop stay in the tree until the end of the frame.
 */
using Godot;
using System.Linq;
using Xunit;

// J12 first-person mode (issue 10).
public class FirstPersonTests
{
	static Node3D level;
	static FirstPersonGUI gui;

	// A first-person level as its scene would hold it: the player (group Player, capsule, on the floor) and the GUI with its pause menu.
	static FirstPersonPlayer Start()
	{
		Boot.Start();
		Load.loading = false;
		FirstPersonPlayer.hascontrol = true;
		ItemManager.Inventory.Clear();
		GameManager.debug = true; // the status line shows only in debug builds
		level = Boot.Scene<Node3D>();
		var p = new FirstPersonPlayer();
		p.AddToGroup("Player");
		p.GetNode<CollisionShape3D>("CollisionShape3D").Shape = new CapsuleShape3D();
		// OnFloor is set by hand, so the player starts in a floor state without needing a floor
		// body under it.
		p.OnFloor = true;
		level.AddChild(p);
		p.camera.Position = new Vector3(0, 2, 0);
		// Process mode Always keeps the GUI and its pause menu running while the tree is paused.
		gui = new FirstPersonGUI { ProcessMode = Node.ProcessModeEnum.Always };
		gui.AddChild(new FirstPersonPauseMenu { Name = "PauseMenu", Visible = false });
		gui.GetNode<Control>("InvParent").Visible = false;
		gui.GetNode<Label>("SaleLabel").Visible = false;
		level.AddChild(gui);
		Boot.Step(45); // the item icons render over the first frames
		return p;
	}

	static void Key(string action, int frames = 1)
	{
		// The action is pressed, held for the given number of frames, then released.
		Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = true });
		Boot.Step(frames);
		Input.ActionRelease(action);
	}

	static Prop PickUp(FirstPersonPlayer p, ItemManager.Types type)
	{
		var prop = new Prop { type = type };
		level.AddChild(prop);
		// Setting Collider directly makes the grabber report the prop without a physics query.
		p.GetNode<RayCast3D>("%Camera3D/Grabber").Collider = prop;
		Boot.Press("interact");
		return prop;
	}

	static TextureButton[] Bar() => gui.GetNode("BottomBar").GetChildren().OfType<TextureButton>().Where(b => !b.IsQueuedForDeletion()).ToArray();

	// Opens the inventory and picks an entry of a slot's popup menu (0 Equip, 1 Drop).
	static void Choose(int slot, int entry)
	{
		if (!gui.GetNode<Control>("InvParent").Visible) Key("inventory");
		var button = gui.GetNode("InvParent/Inventory").GetChildren().OfType<TextureButton>().Where(b => !b.IsQueuedForDeletion()).ElementAt(slot);
		button.GetChildren().OfType<PopupMenu>().Single().EmitSignal("index_pressed", entry);
		// One frame lets the GUI act on the menu choice.
		Boot.Step();
	}

	[Fact]
	public void PickedUpPropFillsTheBarAndDropPutsItBackInTheWorld()
	{
		var p = Start();
		int picked = 0;
		p.ability.PickedUp += () => picked++;
		var battery = PickUp(p, ItemManager.Types.Battery);
		Assert.Equal(1, picked);
		Assert.Equal(battery, ItemManager.Inventory.Single());
		// A picked-up prop leaves the tree while it is in the inventory, and dropping it puts it
		// back under the level.
		Assert.False(battery.IsInsideTree());
		Assert.NotNull(Bar().Single().Material);
		Assert.Contains("Battery", gui.GetNode<Label>("Status").Text);

		Key("inventory");
		// Opening the inventory takes control away, and the drop hands it back.
		Assert.False(FirstPersonPlayer.hascontrol);
		Choose(0, 1);
		Assert.Empty(ItemManager.Inventory);
		Assert.Equal(level, battery.GetParent());
		Assert.Empty(Bar());
		Assert.True(FirstPersonPlayer.hascontrol);

		gui.UpdateSaleText(120, 500);
		Assert.True(gui.GetNode<Label>("SaleLabel").Visible);
		// The label shows the current amount over the target, each with a dollar sign.
		Assert.Equal("$120/$500", gui.GetNode<Label>("SaleLabel").Text);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void EquipSelectsItsSlotOnTheBarOnlyWithinTheBar()
	{
		var p = Start();
		PickUp(p, ItemManager.Types.Battery);
		var mug = PickUp(p, ItemManager.Types.Mug1);
		(byte slot, bool reload) selected = (9, false);
		p.ability.BarSelected += (i, r) => selected = (i, r);
		Choose(1, 0);
		Assert.Equal((1, true), ((int)selected.slot, selected.reload));
		Assert.Equal(1, p.ability.itemSlot);
		// Only the selected slot carries an outline material.
		Assert.Equal(new[] { false, true }, Bar().Select(b => b.Material != null));

		// Slot 5 is past the two items held, so no button is outlined.
		p.ability.ChangeSlot(5);
		Assert.All(Bar(), b => Assert.Null(b.Material));

		// Dropping the selected item leaves the bar with the others and no outline.
		p.ability.ChangeSlot(1);
		Choose(1, 1);
		Assert.Equal(level, mug.GetParent());
		Assert.Equal(ItemManager.Types.Battery, ItemManager.Inventory.Single().type);
		Assert.Null(Bar().Single().Material);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void PlayerMovesCrouchesAndLooksUnlessLooking()
	{
		var p = Start();
		var steps = Boot.Heard((int)AudioManager.Ids.Footstep);
		// Forward moves toward negative Z; 30 frames carry the player past -0.3.
		Boot.Press("move_forward", 30);
		Assert.True(p.Position.Z < -0.3f);
		var x = p.Position.X;
		Boot.Press("move_right", 30);
		Assert.True(p.Position.X > x + 0.3f);
		Assert.True(steps() > 0);

		// Standing still it stops; off a ledge it falls freely and can't jump in the air.
		Boot.Step(60);
		Assert.Equal(FirstPersonPlayer.PhysicStates.FloorStatic, p.currentState);
		p.OnFloor = false;
		Boot.Step(30);
		Boot.Press("ui_accept");
		// After 30 frames off the floor the player is still falling faster than 4.5, so the jump
		// press is ignored in the air.
		Assert.True(p.Velocity.Y < -4.5f);
		p.OnFloor = true;

		// A mouse move in the same frame as the crouch key doesn't toggle it again.
		var capsule = (CapsuleShape3D)p.GetNode<CollisionShape3D>("CollisionShape3D").Shape;
		Input.ParseInputEvent(new InputEventAction { Action = "camera", Pressed = true });
		Input.ParseInputEvent(new InputEventMouseMotion());
		Input.ActionRelease("camera");
		// The crouch pressed together with the mouse move lowers the camera and the capsule from 2
		// to 1 once, and the second press stands the player back up.
		Assert.Equal(1, p.camera.Position.Y);
		Assert.Equal(1, capsule.Height);
		Key("camera");
		Assert.Equal(2, p.camera.Position.Y);
		Assert.Equal(2, capsule.Height);

		// Moving the mouse down by 10 pitches the camera to a negative X angle.
		Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(0, 10) });
		Assert.True(p.camera.RotationDegrees.X < 0);
		// While Looking is set, mouse motion and the crouch key change nothing.
		p.ability.Looking = true;
		var look = p.camera.RotationDegrees;
		Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(0, 10) });
		Key("camera");
		Assert.Equal(look, p.camera.RotationDegrees);
		Assert.Equal(2, capsule.Height);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void EveryTakeDamageCallerHurtsAndDeathLeadsToGameOver()
	{
		var p = Start();
		Assert.True(p.HasMethod("takeDamage"));
		// The call goes by name and is deferred, like any other caller of takeDamage, and one
		// point of damage is enough to bring health to zero or below.
		p.CallDeferred("takeDamage", level, 1);
		Boot.Step();
		Assert.True(p.health <= 0);
		Assert.False(FirstPersonPlayer.hascontrol);
		var at = p.Position;
		Boot.Press("move_forward", 10);
		Assert.Equal(at.X, p.Position.X);
		Assert.Equal(at.Z, p.Position.Z);

		// Holding click for 300 frames brings control back and requests the game-over scene.
		Key("click", 300);
		Assert.True(FirstPersonPlayer.hascontrol);
		Assert.Equal("res://Scenes/System/GameOver.tscn", Boot.Tree.RequestedScenePath);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void PauseMenuPausesResumesExitsAndQuitsAndTheStickSteersIt()
	{
		Start();
		// The virtual stick feeds its X value into the ui_left/ui_right axis, here 0.8.
		gui.Call("OnVStickChange", new Vector2(0.8f, 0));
		Assert.Equal(0.8f, Input.GetAxis("ui_left", "ui_right"));
		var menu = gui.GetNode<FirstPersonPauseMenu>("PauseMenu");
		Key("pause");
		Assert.True(Boot.Tree.Paused && menu.Visible);
		menu.Call("_on_Resume_pressed");
		Assert.False(Boot.Tree.Paused || menu.Visible);
		Assert.Equal(Input.MouseModeEnum.Captured, Input.MouseMode);

		menu.Call("_on_Quit_pressed");
		Assert.True(Boot.Tree.QuitRequested);
		Key("pause");
		// Exiting to the menu unpauses first, then requests the menu scene within the 300 frames
		// that follow.
		menu.Call("_on_ExitToMenu_pressed");
		Assert.False(Boot.Tree.Paused);
		Boot.Step(300);
		Assert.Equal("uid://et0uuyltq600", Boot.Tree.RequestedScenePath);
	}
}
