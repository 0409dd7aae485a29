/*
 * These tests drive the dialogue boxes, the NPCs and the luci hint popup through the Boot harness.
 * Level starts a fresh game and gives the level a UserInterface layer, which it stores in the
 * static ui field. Boxes are added under that layer, and NPC tests look their boxes up there, so
 * Level must run first in every test. Frames advance through Boot.Step and Boot.Until. Meow moves
 * the box to its next line, and Line waits until a line is fully typed before reading it. Every
 * test ends by checking that the tree logged no errors.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

// J14 dialogue boxes and Lucy, J15 NPCs (issue 7).
public class DialogueTests
{
	/// <summary>
	/// Set by Level and read by Box and by any test that finds a box an NPC spawned, so it always
	/// points at the current test's layer.
	/// </summary>
	static CanvasLayer ui;

	// A level with the UserInterface layer its scene holds.
	static Node3D Level()
	{
		// The game is reset first and the username set afterwards, so the greeting line in the
		// first test reads the new name rather than a leftover one.
		Boot.NewGame();
		GameManager.username = "Ann";
		var level = Boot.Scene<Node3D>();
		ui = new CanvasLayer { Name = "UserInterface" };
		// The layer is a child of the level, so every box added under it enters the tree with the
		// level.
		level.AddChild(ui);
		return level;
	}

	static void Meow()
	{
		// One step after the press lets the box handle the action before the caller asserts
		// anything.
		Boot.Press("meow");
		Boot.Step();
	}

	static DialogBox Box(string key)
	{
		// The key is assigned before AddChild, so it is already in place when the box enters the
		// tree and starts reading lines.
		var box = ResourceLoader.Load<PackedScene>("uid://cwqm5o3ihuste").Instantiate<DialogBox>();
		box.key = key;
		ui.AddChild(box);
		return box;
	}

	// Waits until a text line is typed out and returns it.
	static string Line(DialogBox box)
	{
		var text = box.GetNode<RichTextLabel>("Text");
		// The non-empty check matters because the text is briefly empty between lines, for example
		// during a WAIT, and an empty string would otherwise count as fully typed.
		Boot.Until(() => text.Text != "" && text.VisibleCharacters >= text.Text.Length);
		Boot.Step(3);
		return text.Text;
	}

	[Fact]
	public void BoxShowsLinesOnMeowRunsCommandsAndCloses()
	{
		Level();
		// Heard returns a counter that reports how many times the Success sound has played since
		// this call.
		var success = Boot.Heard((int)AudioManager.Ids.Success);
		int done = 0;
		var box = Box("Intro");
		box.Done += () => done++;
		// One frame lets the box start, and starting the box is what takes control away from the
		// player.
		Boot.Step();
		Assert.False(GameManager.hascontrol);
		var text = box.GetNode<RichTextLabel>("Text");
		Boot.Until(() => text.Text != "");
		Boot.Step(10);
		Assert.Equal(11, text.VisibleCharacters); // after the SETNAME line it is typed once: a character a frame
		Assert.Equal("Hello, Ann! Welcome outside.", Line(box));
		Assert.Equal("[b]Guide[/b]", box.GetNode<RichTextLabel>("Name").Text);
		Assert.Equal(0, success());
		// A press on a fully typed line plays Success once, so the counter goes from 0 to 1.
		Meow();
		Assert.Equal(1, success());
		Assert.Equal("", box.GetNode<RichTextLabel>("Text").Text); // WAIT%0.5 holds
		Meow();
		Assert.Equal("Press meow to talk to others.", Line(box));
		Assert.False(GameManager.hascontrol);
		Meow();
		// Done fires exactly once, when the last line is dismissed. The box is freed on a later
		// frame, and only then is control handed back.
		Assert.Equal(1, done);
		Boot.Until(() => !GodotObject.IsInstanceValid(box));
		Assert.True(GameManager.hascontrol);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void IfAndEmoBranchOnFlagAndDominantEmotion()
	{
		Level();
		// HolidayBetray branches on the HolidayTownEmerod flag: the flag is unset here, so the box
		// takes the first branch, and setting it on the next line picks the other.
		Assert.Equal("You threw my cube away! Fine, take the emerod.", Line(Box("HolidayBetray")));
		Flags.array[(int)Flags.Saves.HolidayTownEmerod] = true;
		Assert.Equal("You have the emerod already. Off you go.", Line(Box("HolidayBetray")));
		var box = Box("IntBCongrats");
		Line(box);
		Meow();
		Assert.Equal("It waits by the door.", Line(box));
		// From a fresh game, 25 Happy points outweigh every other emotion, so the second line of
		// IntBCongrats takes its happy branch.
		EmotionManager.increaseEmotion(EmotionManager.Emotion.Happy, 25);
		box = Box("IntBCongrats");
		Line(box);
		Meow();
		Assert.Equal("You look happy! It waits by the door.", Line(box));
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void ChoiceSetsFlagAndSwapsTheNpcKey()
	{
		var level = Level();
		// The loop runs once for each answer. The flag is first set to the opposite value, so the
		// check after the choice proves that the choice itself wrote the flag.
		foreach (var (pick, likes, answer) in new[] { ("Yes", true, "Me too!"), ("No", false, "Oh. Maybe one day.") })
		{
			Flags.array[(int)Flags.Saves.LikesKittens] = !likes;
			var npc = new DialogNPC { dialogKey = "OutdoorNPC1" };
			level.AddChild(npc);
			// NpcInteract is called by name, as an interaction would trigger it. It opens a box
			// under ui, and Single checks that exactly one box is there.
			npc.Call("NpcInteract");
			var box = ui.GetChildren().OfType<DialogBox>().Single();
			Assert.Equal("Hi, Ann. Do you like kittens?", Line(box));
			Meow();
			// Two more frames let the box build the choice buttons after the line is dismissed.
			Boot.Step(2);
			var buttons = box.GetNode("Choices/VBoxContainer").GetChildren().OfType<Godot.Button>().ToList();
			Assert.Equal(new[] { "Yes", "No" }, buttons.Select(b => b.Text));
			// Emitting Pressed stands in for a click on the chosen button.
			buttons.First(b => b.Text == pick).EmitSignal(BaseButton.SignalName.Pressed);
			Assert.Equal(answer, Line(box));
			Assert.Equal(likes, Flags.array[(int)Flags.Saves.LikesKittens]);
			Meow(); // SWAPKEY is the last line: the NPC takes the key and the box closes
			Assert.Equal("OutdoorBye", npc.dialogKey);
			Boot.Until(() => !GodotObject.IsInstanceValid(box));
			// The NPC is freed so that the next round starts with only its own NPC in the level.
			npc.QueueFree();
		}
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void AChoiceThatLeadsToAnotherChoiceShowsIt()
	{
		Level();
		var box = Box("Ask");
		// Reflection swaps the private _strings table for three entries. Keys are a label followed
		// by 0, and each CHOICE line lists button text and target label in pairs, so "Red%Ask"
		// leads back to the first choice and "Blue%Blue" leads to the plain line.
		typeof(DialogBox).GetField("_strings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(box, new Dictionary<string, string>
			{ { "Ask0", "CHOICE%Go on%Pick" }, { "Pick0", "CHOICE%Red%Ask%Blue%Blue" }, { "Blue0", "Blue it is." } });
		var choices = box.GetNode<VBoxContainer>("Choices/VBoxContainer");
		// The first choice has one button, "Go on"; the test waits until that button exists.
		Boot.Until(() => choices.GetChildCount() == 1);
		((Godot.Button)choices.GetChild(0)).EmitSignal(BaseButton.SignalName.Pressed);
		// Two frames let the second CHOICE replace the first set of buttons.
		Boot.Step(2);
		var buttons = choices.GetChildren().OfType<Godot.Button>().ToList();
		Assert.Equal(new[] { "Red", "Blue" }, buttons.Select(b => b.Text));
		Assert.True(box.GetNode<Control>("Choices").Visible);
		// The first new button takes focus, so a keyboard or pad can pick a choice without a
		// mouse.
		Assert.True(buttons[0].HasFocus());
		buttons[1].EmitSignal(BaseButton.SignalName.Pressed);
		Assert.Equal("Blue it is.", Line(box));
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void NpcTalksRelaysTriggersAndGoesBackToItsState()
	{
		var level = Level();
		// Each key is paired with the only trigger signal its dialogue should fire.
		foreach (var (key, signal) in new[] { ("AlvetixQuestComplete", "DialogTrigger"), ("TutorialSignTP", "DialogTrigger2"), ("Factory1", "DialogTrigger3") })
		{
			var npc = new DialogNPC { dialogKey = key };
			level.AddChild(npc);
			var fired = new System.Collections.Generic.List<string>();
			// All three signals are connected, so any extra emission would show up in fired and
			// fail the single-element check.
			foreach (var s in new[] { "DialogTrigger", "DialogTrigger2", "DialogTrigger3" })
				npc.Connect(s, Callable.From(() => fired.Add(s)));
			npc.Call("NpcInteract");
			Assert.Equal(DialogNPC.State.Talking, npc.state);
			var box = ui.GetChildren().OfType<DialogBox>().Single();
			Line(box);
			Meow();
			Assert.Equal(new[] { signal }, fired);
			// The NPC returns to Default only after its box is gone, and the test waits for both.
			Boot.Until(() => !GodotObject.IsInstanceValid(box) && npc.state == DialogNPC.State.Default);
			Assert.True(GameManager.hascontrol);
			npc.Call("NpcInteract"); // talks again with a fresh box
			Assert.Equal(DialogNPC.State.Talking, npc.state);
			box = ui.GetChildren().OfType<DialogBox>().Single();
			Line(box);
			Meow();
			Boot.Until(() => !GodotObject.IsInstanceValid(box) && npc.state == DialogNPC.State.Default);
			npc.QueueFree();
		}
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void NpcWandersNearSpawnAndFollowsItsNode()
	{
		var level = Level();
		// The NPC spawns far from the origin, so a target within 20 of (100, 0, 100) on each axis
		// shows the wander point is chosen near the spawn and is not a zero default.
		var wanderer = new DialogNPC { Position = new Vector3(100, 0, 100) };
		wanderer.Set("wander", true);
		var friend = new Node3D { Position = new Vector3(5, 0, 7) };
		var follower = new DialogNPC { follow = true };
		follower.Set("NodeToFollow", friend);
		level.AddChild(friend);
		level.AddChild(wanderer);
		level.AddChild(follower);
		var agent = wanderer.GetNode<NavigationAgent3D>("NavigationAgent3D");
		// The agent's velocity_computed signal is wired to _on_vel by hand, and emitting that
		// signal 30 times below is what moves the wanderer.
		agent.Connect("velocity_computed", new Callable(wanderer, "_on_vel"));
		Boot.Until(() => agent.TargetPosition != Vector3.Zero, 600);
		Assert.True(Math.Abs(agent.TargetPosition.X - 100) <= 20 && Math.Abs(agent.TargetPosition.Z - 100) <= 20);
		var from = wanderer.Position;
		for (int i = 0; i < 30; i++) { agent.EmitSignal("velocity_computed", agent.Velocity); Boot.Step(); }
		Assert.NotEqual(from, wanderer.Position);
		// The follower's navigation target equals the followed node's global position.
		Assert.Equal(friend.GlobalPosition, follower.GetNode<NavigationAgent3D>("NavigationAgent3D").TargetPosition);
		Assert.Empty(Boot.Tree.Errors);
	}

	// The model mesh the NPC's scene gives it.
	static void Model(DialogNPC npc)
	{
		var mesh = new MeshInstance3D { MaterialOverride = new StandardMaterial3D() };
		// useModel and the mesh field are set together, and the mesh is also made a child of the
		// NPC.
		npc.useModel = true;
		npc.Set("mesh", mesh);
		npc.AddChild(mesh);
	}

	[Fact]
	public void NpcFleesWhenHurtDiesAndRespawns()
	{
		var level = Level();
		var spawner = new Respawner();
		// With 2 hp, the first hit leaves the NPC alive and fleeing, and the second hit kills it.
		var npc = new DialogNPC { hp = 2 };
		Model(npc);
		spawner.AddChild(npc);
		level.AddChild(spawner);
		var hitter = new Node3D();
		level.AddChild(hitter);
		int deaths = 0;
		npc.Death += () => deaths++;
		npc.takeDamage(hitter, 1);
		Assert.Equal(DialogNPC.State.Fleeing, npc.state);
		Assert.True(npc.GetNode<AudioStreamPlayer3D>("AudioStreamPlayer3D").Playing);
		npc.takeDamage(hitter, 1);
		Assert.Equal(1, deaths);
		// The NPC fades out and is then freed, so the test waits for it to become invalid rather
		// than checking right after the death.
		Boot.Until(() => !GodotObject.IsInstanceValid(npc), 200); // fades out, then is freed
		// The Respawner then holds exactly one new NPC, whose hp is back at 2.
		var copy = spawner.GetChildren().OfType<DialogNPC>().Single();
		Assert.Equal(2, copy.hp);
		// The copy's death brings back another in turn.
		copy.takeDamage(hitter, 1);
		copy.takeDamage(hitter, 1);
		Boot.Until(() => !GodotObject.IsInstanceValid(copy), 200);
		Assert.Equal(2, spawner.GetChildren().OfType<DialogNPC>().Single().hp);

		// With a model and respawn set, it fades, waits 5 s parked away and comes back whole.
		var ghost = new DialogNPC { hp = 1, Position = new Vector3(3, 0, 4) };
		Model(ghost);
		ghost.Set("respawn", true);
		level.AddChild(ghost);
		ghost.takeDamage(hitter, 1);
		Assert.Equal(DialogNPC.State.Dead, ghost.state);
		// With respawn set, the NPC is first parked at Y 9999 and then returns to its spawn point
		// (3, 0, 4) with full hp and its Default state.
		Boot.Until(() => ghost.GlobalPosition.Y == 9999f, 200);
		Boot.Until(() => ghost.GlobalPosition == new Vector3(3, 0, 4), 400);
		Assert.Equal(1, ghost.hp);
		Assert.Equal(DialogNPC.State.Default, ghost.state);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void LucyGivesIntroOnceThenFlagHintThenRandomHint()
	{
		var level = Level();
		var cat = new player();
		cat.AddToGroup("Player");
		// Each call makes a new lucycreator with the given hints and simulates the player entering
		// it, then returns the newest luci under ui.
		luci Meet(Godot.Collections.Dictionary<Flags.Saves, string> responses)
		{
			var creator = new lucycreator();
			creator.Set("responses", Variant.From(responses));
			level.AddChild(creator);
			creator.Call("_on_body_entered", cat);
			return ui.GetChildren().OfType<luci>().Last();
		}
		// The single hint maps the VisitedFactory flag to LucyRandom2.
		var hints = new Godot.Collections.Dictionary<Flags.Saves, string> { { Flags.Saves.VisitedFactory, "LucyRandom2" } };
		// The first meeting gives the intro, sets MetLuci and starts the luci music.
		var lucy = Meet(hints);
		Assert.Equal("LucyIntro", lucy.key);
		Assert.True(Flags.array[(int)Flags.Saves.MetLuci]);
		Assert.True(Boot.Sound((int)AudioManager.Ids.MusLuci).Playing);
		Assert.Equal("Hi, I'm Lucy! I pop up now and then with a hint.", lucy.GetNode<RichTextLabel>("NinePatchRect/textbox").Text);
		Boot.Until(() => !GodotObject.IsInstanceValid(lucy));
		// With MetLuci set and VisitedFactory still false, the second meeting gives the hint for
		// that flag.
		Assert.Equal("LucyRandom2", Meet(hints).key);
		Flags.array[(int)Flags.Saves.VisitedFactory] = true; // the hint is for a step not yet done
		// Once the flag is set, no hint applies, so the key falls back to a random LucyRandom
		// entry.
		Assert.StartsWith("LucyRandom", Meet(hints).key);
		Assert.Empty(Boot.Tree.Errors);
	}
}
