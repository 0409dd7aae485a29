using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Godot;
using Riptide;
using Xunit;

// J8 multiplayer presence, sync and chat: the game's client and plain clients against the server stand-in in this process.
public class NetworkTests : IDisposable
{
	RelayStandIn.RelayServer relay = new RelayStandIn.RelayServer(0);
	readonly List<Client> others = new List<Client>();
	static readonly Dictionary<int, string> seen = new Dictionary<int, string>(); // what group-1 clients read of players in their channel 3
	static readonly List<string> heard = new List<string>(); // chat lines group-1 clients got
	levelinit level;

	[MessageHandler(2, 1)]
	static void Seen(Message m)
	{
		int id = m.GetInt();
		if (m.GetInt() != 3) return;
		m.GetInt();
		int hat = m.GetInt();
		m.GetInt(); m.GetInt();
		seen[id] = m.GetString() + " hat " + hat;
	}
	[MessageHandler(5, 1)] static void Heard(Message m) => heard.Add(m.GetString());
	static float walked; static int tool; // how far forward the game's cat is seen, and its tool
	[MessageHandler(1, 1)] static void Walked(Message m) { m.GetInt(); m.GetFloat(); m.GetFloat(); walked = m.GetFloat(); }
	[MessageHandler(3, 1)] static void Tool(Message m) { m.GetInt(); tool = m.GetInt(); }
	static string skin; // the custom skin key group-1 clients got
	[MessageHandler(6, 1)] static void Skin(Message m) { m.GetInt(); skin = m.GetString(); }

	// The game started as Init starts it, online, with the player's name and cosmetics.
	void Game(string name, byte skin, byte hat)
	{
		Boot.NewGame();
		KaiMultiplayer.address = "127.0.0.1:" + relay.Port;
		KaiMultiplayer.ids.Clear(); KaiMultiplayer.peerinfo.Clear(); KaiMultiplayer.channels.Clear(); KaiMultiplayer.transforms.Clear();
		seen.Clear(); heard.Clear();
		Boot.Scene<Init>();
		GameManager.username = name;
		GameManager.currSkin = skin;
		GameManager.CosmeticIds = new byte[] { hat, 0, 0 };
		Until(() => KaiMultiplayer.client.IsConnected);
		GameManager.offline = false; // Begin while connected
	}

	// A level scene on its channel, with the UserInterface layer its scene holds.
	levelinit Level(int channel)
	{
		level = new levelinit { Name = "Level" };
		level.Set("multiplayerchannel", channel);
		Boot.Hud(level);
		return Boot.Enter(level);
	}

	// Another player: a plain client speaking the game's protocol; group 1 runs the handlers above.
	Client Other(string name, int hat, int channel, byte group)
	{
		var c = new Client();
		c.Connect("127.0.0.1:" + relay.Port, 5, group, Message.Create(MessageSendMode.Unreliable).AddInt(2));
		others.Add(c);
		Until(() => c.IsConnected);
		c.Send(Message.Create(MessageSendMode.Unreliable, 8).AddString(name));
		c.Send(Message.Create(MessageSendMode.Reliable, 1).AddInt(1).AddInt(hat).AddInt(0).AddInt(0));
		c.Send(Message.Create(MessageSendMode.Unreliable, 4).AddInt(channel));
		return c;
	}

	void Until(Func<bool> done)
	{
		var w = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(w.ElapsedMilliseconds < 3000, "timed out");
			relay.Update();
			foreach (var c in others) c.Update();
			Boot.Step();
			Thread.Sleep(1);
		}
	}

	NetworkPlayer Cat(int id) => level.GetChildren().OfType<NetworkPlayer>().FirstOrDefault(n => n.id == id && !n.IsQueuedForDeletion());
	string Log => level.GetNode<RichTextLabel>("UserInterface/GameUI/SentChat").Text;

	public void Dispose()
	{
		if (level != null && level.IsInsideTree()) Boot.Tree.Root.RemoveChild(level);
		foreach (var c in others) c.Disconnect();
		KaiMultiplayer.client?.Disconnect();
		relay.Stop();
		GameManager.offline = true;
	}

	[Fact]
	public void TwoPlayersInChannelThreeSeeFollowAndChatWithEachOther()
	{
		Game("Mittens", 2, 4);
		var b = Other("Tabby", 7, 3, 1);
		var c = Other("Stray", 5, 1, 2);
		Level(3);
		Until(() => Cat(b.Id) != null && KaiMultiplayer.channels.ContainsKey(c.Id) && seen.ContainsKey(KaiMultiplayer.client.Id));

		Assert.Contains(b.Id, KaiMultiplayer.ids);
		Assert.Equal("Tabby", KaiMultiplayer.peerinfo[b.Id].name);
		Assert.Equal(7, KaiMultiplayer.peerinfo[b.Id].hat);
		Assert.Equal("Mittens hat 4", seen[KaiMultiplayer.client.Id]);
		var cat = Cat(b.Id);
		Assert.Equal((Hat.Hats)7, cat.curremotehat);
		Assert.Equal("Tabby", cat.GetNode<Label3D>("UsernameLabel").Text);
		// the player in channel 1 is known by its channel only
		Assert.Equal(1, KaiMultiplayer.channels[c.Id]);
		Assert.False(KaiMultiplayer.peerinfo.ContainsKey(c.Id));
		Assert.Null(Cat(c.Id));

		var pos = new Vector3(5, 1, -2);
		b.Send(Message.Create(MessageSendMode.Unreliable, 3).AddFloat(5).AddFloat(1).AddFloat(-2).AddFloat(0).AddFloat(1.5f).AddFloat(0).AddFloat(0).AddFloat(0).AddFloat(1));
		Until(() => cat.GlobalPosition.DistanceTo(pos) < 0.01f);
		Assert.Equal(new Vector3(0, 0, 1), cat.looking);

		// the chat box's text goes out on "send" and reaches the other player; its line reaches this GameUI
		var ui = level.GetNode<GameUI>("UserInterface/GameUI");
		ui._on_chat_focus();
		ui.GetNode<LineEdit>("ChatInput").Text = "hello";
		Boot.Press("send");
		b.Send(Message.Create(MessageSendMode.Unreliable, 10).AddString("mrrp"));
		Until(() => heard.Contains("Mittens: hello") && Log.Contains("Tabby: mrrp"));
		Assert.Equal("", ui.GetNode<LineEdit>("ChatInput").Text);

		b.Disconnect();
		Until(() => !KaiMultiplayer.peerinfo.ContainsKey(b.Id));
		Boot.Step();
		Assert.DoesNotContain(b.Id, KaiMultiplayer.ids);
		Assert.False(GodotObject.IsInstanceValid(cat));
		Assert.Contains(c.Id, KaiMultiplayer.ids);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void TheCatSendsWhereItWalksAndTheToolItTakesAndTheHudShowsIt()
	{
		Game("Mittens", 0, 0);
		Flags.ResetData();
		Other("Tabby", 0, 3, 1);
		level = new levelinit { Name = "Level" };
		level.Set("multiplayerchannel", 3);
		var icon = (AtlasTexture)Boot.Hud(level).GetNode<TextureRect>("HBoxContainer/Ability/abilityrect").Texture;
		Boot.Player(level);
		Boot.Enter(level);
		var region = icon.Region;
		walked = tool = 0;
		Input.ActionPress("move_forward");
		Until(() => walked < -0.5f);
		Input.ActionRelease("move_forward");
		Boot.Press("switchup");
		Until(() => tool == (int)Ability.Equip.Heartwand);
		Assert.NotEqual(region, icon.Region);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void PlayersAlreadyInTheRoomAppearQuietlyAndALeaverComesBackAsNew()
	{
		Game("Mittens", 0, 0);
		var b = Other("Tabby", 2, 3, 1);
		var d = Other("Socks", 3, 3, 2);
		Until(() => KaiMultiplayer.channels.GetValueOrDefault(b.Id) == 3 && KaiMultiplayer.channels.GetValueOrDefault(d.Id) == 3);
		Level(3);
		Until(() => Cat(b.Id) != null && Cat(d.Id) != null);
		var cat = Cat(b.Id);
		for (int s = 0; s < 121; s++) { Boot.Step(60); relay.Update(); b.Update(); d.Update(); } // past Lucy's appearance, 30-120 s in
		Assert.DoesNotContain("joined", Log);

		b.Send(Message.Create(MessageSendMode.Unreliable, 2));
		Until(() => KaiMultiplayer.channels[b.Id] != 3);
		Boot.Step();
		Assert.False(GodotObject.IsInstanceValid(cat));
		Assert.Contains("Tabby[/b] left this room.", Log);
		Assert.Equal(2, KaiMultiplayer.peerinfo[b.Id].hat); // left as it was

		b.Send(Message.Create(MessageSendMode.Reliable, 1).AddInt(1).AddInt(9).AddInt(0).AddInt(0));
		b.Send(Message.Create(MessageSendMode.Unreliable, 4).AddInt(3));
		Until(() => Cat(b.Id) != null);
		Assert.Equal((Hat.Hats)9, Cat(b.Id).curremotehat);
		Assert.Contains("Tabby[/b] joined this room.", Log);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void AfterTheServerRestartsTheGameRejoinsItsRoom()
	{
		Game("Mittens", 0, 6);
		Level(3);
		var port = (ushort)relay.Port;
		relay.Stop();
		Until(() => !KaiMultiplayer.client.IsConnected);
		bool failed = false; // down through a round of attempts that fails, then the game tries again
		KaiMultiplayer.client.ConnectionFailed += (s, e) => failed = true;
		for (var w = Stopwatch.StartNew(); !failed; Thread.Sleep(5)) { Assert.True(w.ElapsedMilliseconds < 9000); Boot.Step(); }
		relay = new RelayStandIn.RelayServer(port);
		var names = new List<ushort>(); // who sent a name
		relay.Server.MessageReceived += (s, e) => { if (e.MessageId == 8) names.Add(e.FromClientId); };
		Until(() => KaiMultiplayer.client.IsConnected);
		Other("Tabby", 0, 3, 1);
		Until(() => seen.ContainsKey(KaiMultiplayer.client.Id));
		Assert.Equal("Mittens hat 6", seen[KaiMultiplayer.client.Id]);
		Assert.Single(names, KaiMultiplayer.client.Id); // once, however many rounds failed
	}

	[Fact]
	public void TheCatOfAnotherPlayerWalksWhenItMovesOnlyAlongZ()
	{
		var scenes = PackedScene.Factory; // the network cat's scene holds its animation player
		PackedScene.Factory = path => path == "uid://g4lehtr35nw7" ? Animated(new NetworkPlayer()) : scenes?.Invoke(path);
		try
		{
			Game("Mittens", 0, 0);
			var b = Other("Tabby", 0, 3, 1);
			Level(3);
			Until(() => Cat(b.Id) != null);
			string played = null;
			Cat(b.Id).GetNode<AnimationPlayer>("RootNode/AnimationPlayer").AnimationFinished += n => played = n;
			Boot.Step(10);
			Assert.Equal("A_idle", played);
			b.Send(Message.Create(MessageSendMode.Unreliable, 3).AddFloat(0).AddFloat(0).AddFloat(4).AddFloat(0).AddFloat(0).AddFloat(0).AddFloat(0).AddFloat(0).AddFloat(1));
			Until(() => Cat(b.Id).GlobalPosition.Z > 2);
			Assert.Equal("A_walk", played);
		}
		finally { PackedScene.Factory = scenes; }
	}

	static NetworkPlayer Animated(NetworkPlayer n)
	{
		n.GetNode<AnimationPlayer>("RootNode/AnimationPlayer");
		return n;
	}

	[Fact]
	public void ASkinPickedInOptionsIsUploadedSavedAndWornByTheCatOfAnotherPlayer()
	{
		var host = new RelayStandIn.SkinsHost(0);
		var scenes = PackedScene.Factory; // the network cat's scene holds its mesh and material
		PackedScene.Factory = path => path == "uid://g4lehtr35nw7" ? WithSkin(new NetworkPlayer()) : scenes?.Invoke(path);
		byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 13, 10, 45, 45, 7 }, big = new byte[1000001];
		png.CopyTo(big, 0);
		try
		{
			Game("Mittens", 0, 0);
			Flags.saveSlot = 0;
			GameManager.LoadCustomContent = true;
			KaiMultiplayer.skinserver = "http://127.0.0.1:" + host.Port;
			var b = Other("Tabby", 0, 3, 1);
			Level(3);
			Until(() => Cat(b.Id) != null);
			var o = Boot.Options();
			level.AddChild(o);
			var was = Boot.SkinsRes(("tabby.png", png), ("big.png", big));
			Pick(o, "tabby.png");
			Until(() => skin != null);
			Assert.Equal(skin, GameManager.customskinpath);
			var mine = GameManager.customskin;
			Pick(o, "big.png");
			System.Environment.SetEnvironmentVariable("GODOT_RES_DIR", was);
			Assert.Same(mine, GameManager.customskin); // over 1,000,000 bytes: not the local skin

			// saved, and downloaded again at boot
			GameManager.customskin = null;
			Flags.loadData(0);
			Assert.Equal(png, GameManager.customskin.GetImage().SavePngToBuffer());

			// a player wearing that key: the game downloads it for that player's cat
			b.Send(Message.Create(MessageSendMode.Reliable, 9).AddString(skin));
			var mesh = Cat(b.Id).GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
			Until(() => ((StandardMaterial3D)mesh.MaterialOverride).AlbedoTexture is ImageTexture);
			Assert.Equal(png, ((StandardMaterial3D)mesh.MaterialOverride).AlbedoTexture.GetImage().SavePngToBuffer());
		}
		finally { PackedScene.Factory = scenes; host.Stop(); GameManager.usecustomskin = false; skin = null; }
	}

	static NetworkPlayer WithSkin(NetworkPlayer n)
	{
		n.GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").MaterialOverride = new StandardMaterial3D();
		return n;
	}

	// Opens the list of the skins folder and presses a file's button.
	static void Pick(Options o, string file)
	{
		o.Call("_on_use_custom_skin_pressed");
		var list = o.GetNode("CustomSkinRect/ScrollContainer/VBoxContainer").GetChildren().OfType<Godot.Button>();
		list.First(b => b.Text == file).EmitSignal(BaseButton.SignalName.Pressed);
	}

	[Fact]
	public void RefusedByAServerOfAnotherVersionTheGameKeepsTheReason()
	{
		Boot.Start();
		KaiMultiplayer.address = "127.0.0.1:" + relay.Port;
		// refused by a server of another version, the game keeps the reason for the menus, goes offline and stops trying
		relay.Server.CheckConnection = p => Message.Create(MessageSendMode.Reliable).AddInt(1);
		KaiMultiplayer.rejectreason = 0;
		Boot.Scene<Init>();
		GameManager.offline = false;
		Until(() => KaiMultiplayer.rejectreason == 1);
		Assert.True(GameManager.offline);
		var w = Stopwatch.StartNew();
		Until(() => w.ElapsedMilliseconds > 1500);
		Assert.True(KaiMultiplayer.client.IsNotConnected);
		Assert.Empty(relay.Server.ClientIds);
	}
}
