/*
 * Checks start-up and save loading: a helper writes slot 1 and the settings through Flags.SaveData
 * and then overwrites the statics, so each test can tell whether Init, Flags.LoadSettings or
 * Flags.loadData reads the saved values back.
 */
using Godot;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class BootTests
{
	// Writes slot 1 and the settings the way the game does, then forgets the values.
	static void SaveSlotOne()
	{
		Boot.Start();
		GameManager.debug = false;
		Flags.saveSlot = 1;
		AudioManager.MusicVolume = 0.25f;
		GameManager.username = "Mittens";
		Flags.array[(int)Flags.Saves.VisitedCave] = true;
		GameManager.time = new byte[] { 5, 4, 3 };
		Flags.SaveData();
		// Changing every saved value after the save means the asserts can pass only if a load
		// restores them from disk.
		Flags.saveSlot = 0;
		AudioManager.MusicVolume = 1;
		GameManager.username = "Someone";
		Flags.array = new bool[150];
		GameManager.time = new byte[3];
	}

	[Fact]
	public void BootLoadsSettingsAndSlotConnectsAndOpensTheMenu()
	{
		SaveSlotOne();
		// Binds the relay's default port on loopback to catch the datagram the game sends while
		// booting; disposing the client at the end frees the port.
		using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 25595));
		var content = ProjectSettings.GlobalizePath("res://GameData/UserContent");
		// Deleting the content folder first lets the asserts show that booting creates Skins and
		// Images again.
		if (Directory.Exists(content)) Directory.Delete(content, true);

		Boot.Scene<Init>();
		Boot.Step();

		Assert.Equal(1, Flags.saveSlot);
		Assert.Equal(0.25f, AudioManager.MusicVolume);
		Assert.Equal("Mittens", GameManager.username);
		Assert.True(Flags.array[(int)Flags.Saves.VisitedCave]);
		Assert.Equal(new byte[] { 5, 4, 3 }, GameManager.time);
		Assert.True(Directory.Exists(ProjectSettings.GlobalizePath("res://GameData/UserContent/Skins")));
		Assert.True(Directory.Exists(ProjectSettings.GlobalizePath("res://GameData/UserContent/Images")));
		var from = new IPEndPoint(IPAddress.Any, 0);
		// With a 3 s timeout, no datagram makes Receive throw and fail the test instead of
		// blocking forever.
		server.Client.ReceiveTimeout = 3000;
		Assert.NotEmpty(server.Receive(ref from));
		Assert.Equal("uid://et0uuyltq600", Boot.Tree.RequestedScenePath);
		Assert.Empty(Boot.Tree.Errors);
	}

	[Fact]
	public void MissingSettingsKeepDefaults()
	{
		Boot.Start();
		Flags.saveSlot = 2;
		// Boot.Start made a fresh user folder, so there is no settings file and saveSlot keeps the
		// 2 set just before.
		Flags.LoadSettings();
		Assert.Equal(2, Flags.saveSlot);
	}

	[Fact]
	public void SaveWithoutItsKeyLeavesProgressAsItWas()
	{
		SaveSlotOne();
		File.Delete(ProjectSettings.GlobalizePath("user://key1.adoration"));
		// Set after SaveSlotOne's reset: if loadData replaced the array, VisitedTower would be
		// cleared and VisitedCave set.
		Flags.array[(int)Flags.Saves.VisitedTower] = true;
		Flags.loadData(1);
		Assert.True(Flags.array[(int)Flags.Saves.VisitedTower]);
		Assert.False(Flags.array[(int)Flags.Saves.VisitedCave]);
	}
}
