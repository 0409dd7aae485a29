/*
 * These tests cover emotions, cosmetics, collectibles and the shop through the Boot harness. Their
 * state lives in static members of EmotionManager, GameManager, Flags and player. Start and Level
 * call NewGame first so that each test begins from that reset state. Level builds a level type
 * with a HUD so that the screen filter and mood icon exist, and Cat gives the player a particle
 * mesh with a material. Points maps an emotion to the byte counter that EmotionManager keeps for
 * it.
 */
using Godot;
using System;
using System.Linq;
using Xunit;
using Emo = EmotionManager.Emotion;

// J17 emotions, J13 cosmetics and dress-up, J19 collectibles and shop (issue 8).
public class EmotionTests
{
	/// <summary>
	/// This is the resource path of the filter material the HUD shows when no emotion dominates;
	/// tests compare filter materials by path against it.
	/// </summary>
	const string CalmFilter = "uid://c0gqmd1r3iir2";

	// A new game entering a plain scene.
	static Node3D Start()
	{
		Boot.NewGame();
		return Boot.Scene<Node3D>();
	}

	// A level scene with the HUD its scene gives.
	static T Level<T>() where T : levelinit, new()
	{
		Boot.NewGame();
		// The level is named after its type, and the HUD is added before Enter puts the level in
		// the tree.
		var level = new T { Name = typeof(T).Name };
		Boot.Hud(level);
		return Boot.Enter(level);
	}

	// The player with the cosmetic particles' quad its scene gives.
	static player Cat(Node level)
	{
		var cat = Boot.Player(level);
		// The cosmetic particle gets a quad with a material, so the particle node has a material
		// to work with, as its scene would give it.
		cat.GetNode<CosmeticParticles>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D3/Cosmetic").DrawPass1 = new QuadMesh { Material = new StandardMaterial3D() };
		return cat;
	}

	static Node3D Touch()
	{
		var body = new Node3D();
		body.AddToGroup("Player");
		return body;
	}

	/// <summary>
	/// Every emotion without its own arm, None included, maps to npoints.
	/// </summary>
	static byte Points(Emo e) => e switch
	{
		Emo.Happy => EmotionManager.hpoints, Emo.Anger => EmotionManager.apoints, Emo.Stress => EmotionManager.spoints,
		Emo.Love => EmotionManager.lpoints, Emo.Zeal => EmotionManager.zpoints, _ => EmotionManager.npoints
	};

	[Fact]
	public void MoodObjectRaisesItsEmotionAndTheHudFollows()
	{
		var level = Level<levelinit>();
		var filter = level.GetNode<ColorRect>("UserInterface/GameUI/ScreenShader");
		Assert.Equal(CalmFilter, filter.Material.ResourcePath);
		var moods = level.GetChildren().OfType<moodObject>().ToList();
		// The level built this way holds 45 mood objects, and the test uses the first one that
		// carries a real emotion.
		Assert.Equal(45, moods.Count);
		var mood = moods.First(m => m.emotion != Emo.None);
		mood.Call("_on_body_entered", Touch());
		// One touch adds 25 points, and from a fresh game that alone makes the emotion dominant,
		// switches the filter away from calm and shows the mood icon.
		Assert.Equal(25, Points(mood.emotion));
		Assert.Equal(mood.emotion, EmotionManager.domEmotion);
		Assert.True(level.GetNode<TextureRect>("UserInterface/GameUI/mood").Visible);
		Assert.NotEqual(CalmFilter, filter.Material.ResourcePath);
		// Range(107, 6) covers ids 107 to 112, and one of those sounds must be playing.
		Assert.Contains(Enumerable.Range(107, 6), id => Boot.Sound(id).Playing);
		Boot.Step();
		// The mood object is freed by the following frame.
		Assert.False(GodotObject.IsInstanceValid(mood));
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void EmotionsSaturateAndTheStrongestDominates()
	{
		Start();
		// Twelve raises of 25 add up to 300, and the counter saturates at 255.
		for (int i = 0; i < 12; i++) EmotionManager.increaseEmotion(Emo.Love, 25);
		Assert.Equal(255, EmotionManager.lpoints); // saturates instead of wrapping
		Assert.Equal(Emo.Love, EmotionManager.domEmotion);
		// Zeal then equals Love at 255, and Love stays dominant.
		EmotionManager.increaseEmotion(Emo.Zeal, 255);
		Assert.Equal(Emo.Love, EmotionManager.domEmotion); // a tie keeps the first
		EmotionManager.resetEmotions();
		EmotionManager.npoints = 255; // as the beds leave it
		EmotionManager.increaseEmotion(Emo.Stress, 100);
		// npoints at 255 outweighs Stress at 100.
		Assert.Equal(Emo.None, EmotionManager.domEmotion); // a calm reset outweighs a partial emotion
		// Stress goes from 100 to 255 after saturating, equal to npoints, and Stress then
		// dominates.
		EmotionManager.increaseEmotion(Emo.Stress, 255);
		Assert.Equal(Emo.Stress, EmotionManager.domEmotion);
	}

	[Fact]
	public void BedClearsTheMoodAndReloadsTheLevel()
	{
		var level = Level<levelinit>();
		// The scene path is set so the test can check that the reload requests this same path.
		level.SceneFilePath = "res://Scenes/Levels/Outside.tscn";
		var bed = new EmotionReset();
		var sfx = new AudioStreamPlayer();
		var label = new Label3D { Visible = false };
		bed.AddChild(sfx);
		bed.AddChild(label);
		bed.Set("sfx", sfx);
		bed.Set("label", label);
		level.AddChild(bed);
		var cat = new player();
		// Entering the inner sub-area only shows the label.
		bed.Call("_on_subarea_body_entered", cat);
		Assert.True(label.Visible);
		bed.Call("_on_body_entered", cat); // calm already: nothing happens
		Assert.False(sfx.Playing);
		EmotionManager.increaseEmotion(Emo.Anger, 100);
		bed.Call("_on_body_entered", cat);
		// The order is none, happy, anger, stress, love, zeal: every counter is cleared except
		// npoints, which is set to 255.
		Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 0 }, new[] { EmotionManager.npoints, EmotionManager.hpoints, EmotionManager.apoints, EmotionManager.spoints, EmotionManager.lpoints, EmotionManager.zpoints });
		Assert.Equal(Emo.None, EmotionManager.domEmotion);
		Assert.Equal(CalmFilter, level.GetNode<ColorRect>("UserInterface/GameUI/ScreenShader").Material.ResourcePath);
		Assert.True(sfx.Playing);
		// The bed requests a reload of the level's own scene, which can arrive a few frames later.
		Boot.Until(() => Boot.Tree.RequestedScenePath == level.SceneFilePath);
	}

	[Fact]
	public void PickupsDressThePlayerAndTheMirrorShowsIt()
	{
		var level = Start();
		// Skin 3 must come out as the texture at skinsArray[3] on the player's mesh.
		GameManager.currSkin = 3;
		var cat = Cat(level);
		var skin = (StandardMaterial3D)cat.GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh").MaterialOverride;
		Assert.Equal(GameManager.skinsArray[3], skin.AlbedoTexture.ResourcePath);
		var hat = new HatPickup();
		hat.Set("hat", (int)Hat.Hats.Tophat);
		var glasses = new GlassesPickup();
		glasses.Set("Type", 5);
		var sparkle = new ParticlePickup();
		sparkle.Set("particletype", (int)CosmeticParticles.ParticleType.Hex);
		sparkle.GetNode<MeshInstance3D>("MeshInstance3D").Mesh = new QuadMesh { Material = new StandardMaterial3D() };
		var pickups = new Node[] { hat, glasses, sparkle };
		foreach (var p in pickups) level.AddChild(p);
		foreach (var p in pickups) p.Call("_on_body_entered", cat);
		// CosmeticIds holds the hat, glasses and particle ids in that order, with the tophat
		// stored as 6.
		Assert.Equal(new byte[] { 6, 3, 5 }, GameManager.CosmeticIds);
		Assert.Equal(Hat.hatpaths[6], cat.hat.Mesh.ResourcePath);
		Assert.Equal(Glasses.GlassesPaths[5], cat.glasses.Mesh.ResourcePath);
		Assert.True(cat.particle.Emitting);
		foreach (var p in pickups) p.Call("_on_body_entered", cat); // the same pickup takes it off
		Assert.Equal(new byte[] { 0, 0, 0 }, GameManager.CosmeticIds);
		Assert.False(cat.particle.Emitting);

		var cam = new Camera3D();
		var mirror = new Mirror { Position = new Vector3(0, 0, 3) };
		mirror.Set("MirrorCam", cam);
		level.AddChild(cam);
		level.AddChild(mirror);
		Boot.Step();
		var eye = cat.GetCamPos();
		Assert.Equal(new Vector3(eye.X, eye.Y, 6 - eye.Z), cam.GlobalPosition); // mirrored across z = 3
		mirror.Set("mirrorz", false);
		Boot.Step();
		Assert.Equal(new Vector3(-eye.X, eye.Y, eye.Z), cam.GlobalPosition); // across x = 0
		// The SubViewport is the window size divided by 1.25, so a 1280x720 window gives 1024x576.
		Assert.Equal((Vector2I)((Vector2)mirror.GetWindow().Size / 1.25f), mirror.GetNode<SubViewport>("SubViewport").Size);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void DressupShowsTheRoomAndStaringRevealsTheEmerod()
	{
		var level = Level<Dressup>();
		level.Call("ShowRoom");
		Assert.True(Boot.Sound(60).Playing);
		Assert.True(level.GetNode<Node3D>("RoomEnterDoor").Visible);
		var cat = Touch();
		level.AddChild(cat);
		var watch = new DressUpEvent { Position = new Vector3(0, 0, 10) };
		level.AddChild(watch);
		level.GetNode<Node3D>("Shards/Emerod").Visible = false;
		level.GetNode<Node3D>("EmotionEvents/Skin").Visible = false;
		// Staring starts a timer. At 60 frames a second, the skin is still hidden after 29 s, the
		// overlay and skin are shown by 31 s, and by 40 s the overlay is gone and the emerod
		// appears.
		watch.Call("_on_screen_entered");
		Boot.Step(60 * 29);
		Assert.False(level.GetNode<Node3D>("EmotionEvents/Skin").Visible);
		Boot.Step(60 * 2);
		Assert.True(level.GetNode<ColorRect>("UserInterface/ColorRect2").Visible);
		Assert.True(level.GetNode<Node3D>("EmotionEvents/Skin").Visible);
		Boot.Step(60 * 9);
		Assert.False(level.GetNode<ColorRect>("UserInterface/ColorRect2").Visible);
		Assert.True(level.GetNode<Node3D>("Shards/Emerod").Visible);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void EmerodCountsOnceSetsItsFlagAndIsSaved()
	{
		var level = Start();
		var emerod = new Emerod();
		emerod.Set("val", (int)Flags.Saves.OutdoorEmerod);
		level.AddChild(emerod);
		emerod.Call("_on_body_entered", Touch());
		Assert.True(Boot.Sound(15).Playing);
		Assert.Equal(1, GameManager.emerodcount);
		// Reset followed by load shows that both the count and the flag came back from the save
		// slot.
		Flags.ResetData();
		Flags.loadData(Flags.saveSlot);
		Assert.Equal(1, GameManager.emerodcount); // the pickup saved itself, count included
		Assert.True(Flags.array[(int)Flags.Saves.OutdoorEmerod]);
		var again = new Emerod();
		again.Set("val", (int)Flags.Saves.OutdoorEmerod);
		level.AddChild(again);
		Boot.Step();
		Assert.False(GodotObject.IsInstanceValid(again)); // a collected emerod is gone on the next visit
		var key = new SKKey();
		level.AddChild(key);
		int got = 0;
		key.Collected += () => got++;
		key.Call("_on_body_entered", Touch());
		// A second touch does not fire Collected again.
		key.Call("_on_body_entered", Touch());
		Assert.Equal(1, got);
	}

	[Fact]
	public void CoinHealsAndCountsAndTheMerchantSellsForCoins()
	{
		var level = Start();
		var cat = new player();
		cat.AddToGroup("Player");
		// player.hp is static; the coin raises it from 2 to 3 and adds one coin to the count.
		player.hp = 2;
		GameManager.col = 0;
		var coin = new Coin();
		level.AddChild(coin);
		coin.Call("_on_body_entered", cat);
		Assert.Equal(3, player.hp);
		Assert.Equal(1, GameManager.col);
		Assert.Equal(1, Flags.GetValue(Flags.TrackedValue.ColsCollected));
		Assert.True(Boot.Sound(77).Playing);

		var shop = new Merchant();
		var sign = new Node3D { Visible = false };
		var reward = new Node3D { Visible = false };
		// required is the price in coins, whatever is the sign shown while the player is in range,
		// and reward appears once the sale is made.
		shop.Set("required", 2);
		shop.Set("whatever", sign);
		shop.Set("reward", reward);
		shop.Set("save", (int)Flags.Saves.DidThing);
		foreach (var n in new Node[] { sign, reward, shop }) level.AddChild(n);
		shop.Call("_on_body_entered", cat);
		Assert.True(sign.Visible);
		Assert.Contains(new[] { 94, 95, 96 }, id => Boot.Sound(id).Playing);
		shop.Call("_on_body_exited", cat);
		Assert.False(sign.Visible);
		Assert.Contains(new[] { 99, 100 }, id => Boot.Sound(id).Playing);
		shop.Call("_on_body_entered", cat);
		void Interact() { Boot.Press("interact"); Boot.Step(); }
		Interact();
		Assert.Equal(1, GameManager.col); // too few coins: nothing sold
		Assert.False(reward.Visible);
		GameManager.col = 5;
		Interact();
		// The sale takes 2 of the 5 coins, leaving 3.
		Assert.Equal(3, GameManager.col);
		Assert.True(reward.Visible);
		shop.Call("_on_body_exited", cat); // sold once: nothing more, from far away
		GameManager.col = 6;
		Interact();
		Assert.Equal(6, GameManager.col);
		Assert.Empty(Boot.Tree.Errors);
	}
}
