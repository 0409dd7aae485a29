using Godot;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using FileAccess = Godot.FileAccess;

public class Flags
{
	/// <summary>
	/// Each member's numeric value is its index into array, so inserting a member anywhere but the
	/// end moves the index of every later flag and misreads older saves. Values must also stay
	/// below array's length of 150.
	/// </summary>
	public enum Saves : UInt16
	{
		Saved, DidThing, EnteredCastle, VisitedHolidayTown, HolidayTownRoom, HolidayTownEmerod,
		VisitedFactory, FactoryKey, FactoryRoom, VisitedCtf, CtfEmerod, CtfRoom, VisitedSL, SLEmerod, SLRoom,
		MetLuci, OutdoorEmerod, OutdoorRoom, IndoorEmerod, IndoorRoom, GPT, FirstPerson,
		ChessKey, ChessRoom, VisitedChess, WonTheRace, VisitedGarden,
		VisitedInteriorLobbyB, InteriorLobbyBKey, InteriorLobbyBRoom, VisitedCity, CityEmerod, CityRoom, VisitedCloudWorld,
		CloudWorldEmerod, CloudWorldRoom, VisitedTower, TowerKey, TowerRoom, VisitedMilCamp, MilCampEmerod, MilCampRoom,
		VisitedCave, CaveKey, CaveRoom, VisitedOceanTemple, OceanTempleEmerod, OceanTempleRoom, VisitedDressup, DressupEmerod, DressupRoom,
		UnlockedHTWarp, UnlockedCityGate, Trapped, VisitedFlowerworld, FlowerworldEmerod, FlowerworldRoom, VisitedKittenGraveyard, KittenGraveyardKey, KittenGraveyardRoom,
		VisitedMusuem, MusuemEmerod, MusuemRoom, VisitedSwamp, SwampKey, SwampRoom, VisitedIsland, IslandEmerod, IslandRoom,
		VisitedSKWorld, SKWorldEmerod, SKWorldRoom, VisitedVoxelWorld, VoxelWorldEmerod, VoxelWorldRoom, VisitedHouseWorld, HouseWorldKey, HouseWorldRoom,
		UnlockedGarden, UnlockedCyberspace, VisitedCyberspace, CyberspaceEmerod, CyberspaceRoom,
		LikesKittens, DislikesKittens, KilledTheKittens, KilledLover, PriestScare, LoverScare, PoolcatDied, VisitedPool, UnlockedFlowerworld
	}
	// Flags that gate a dialog; a race won is not launched again.
	public enum CanDialog : UInt16 { chess_intro_launch_race = Saves.WonTheRace }
	/// <summary>
	/// Serialized whole as JSON, so after a load its length is the length of the array that was
	/// saved, not necessarily 150.
	/// </summary>
	public static bool[] array = new bool[150];	//list of save flags stored true/false

	/// <summary>
	/// Each member's numeric value indexes ints, which has 15 entries.
	/// </summary>
	public enum TrackedValue
	{
		CatsKilled, ColsCollected
	}

	public static int[] ints = new int[15];
	

	/// <summary>
	/// Picks the files kitten{n}, mobile{n} and key{n}, and the registry value names used for this
	/// slot. It is persisted as the first settings line so the last slot used is restored.
	/// </summary>
	public static byte saveSlot = 0;


	
	/// <summary>
	/// Writes seven lines in the fixed order that LoadSettings reads back. Bools become
	/// "True"/"False", which bool.Parse accepts.
	/// </summary>
	public static void SaveSettings()
	{
		FileAccess save = FileAccess.Open("user://settings.adoration", FileAccess.ModeFlags.Write);
		save.StoreLine(saveSlot.ToString());
		save.StoreLine(GameManager.LoadCustomContent.ToString());
		save.StoreLine(GameManager.MouseSensitivity.ToString());
		save.StoreLine(AudioManager.MusicVolume.ToString());
		save.StoreLine(AudioManager.SfxVolume.ToString());
		save.StoreLine(Options.ReleaseInputOnEnter.ToString());
		save.StoreLine(Options.LowGraphics.ToString());
		save.Close();
	}

	public static int GetValue(TrackedValue value)
	{
		return ints[(int)value];
	}
	
	/// <summary>
	/// Overwrites without range checks; the debug print records every change.
	/// </summary>
	public static void SetValue(TrackedValue targetvalue, int value)
	{
		ints[(int)targetvalue] = value;
		GameManager.PrintDebug($"{targetvalue.ToString()} was set to: {value.ToString()}", GameManager.OutputType.Standard);
	}
	
	/// <summary>
	/// Any missing or malformed line makes a Parse throw, and the empty catch swallows it. Fields
	/// assigned before the bad line keep their new values, and the rest keep what they had.
	/// </summary>
	public static void LoadSettings()
	{
		try
		{
			using FileAccess save = FileAccess.Open("user://settings.adoration", FileAccess.ModeFlags.Read);
			// Godot's FileAccess.Open returns null when the file can't be opened, so a first run
			// keeps the built-in defaults.
			if (save == null) return;
			saveSlot = byte.Parse(save.GetLine());
			GameManager.LoadCustomContent = bool.Parse(save.GetLine());
			GameManager.MouseSensitivity = float.Parse(save.GetLine());
			AudioManager.MusicVolume = float.Parse(save.GetLine());
			AudioManager.SfxVolume = float.Parse(save.GetLine());
			
			Options.ReleaseInputOnEnter = bool.Parse(save.GetLine());
			Options.LowGraphics = bool.Parse(save.GetLine());
		}
		catch (Exception) { }
	}
	
	/// <summary>
	/// Android is checked before the debug flag, so Android saves even in debug mode, while other
	/// platforms write nothing in debug.
	/// </summary>
	public static void SaveData()
	{
		if (OS.GetName() == "Android") { SaveAndroid(); return; }
		if (GameManager.debug == true) return;
		SaveSettings();
		// Set before serialization so the written flags include it.
		array[(ushort)Saves.Saved] = true; //mark this save as actually having progress
		// Write mode truncates, so the slot file is rebuilt in full each time.
		var save = FileAccess.Open("user://kitten" + saveSlot.ToString() + ".adoration", FileAccess.ModeFlags.Write);
		// Indented JSON spans several lines, which is fine here because it is encrypted and Base64
		// encoded into a single line before storing.
		string savearray = JsonConvert.SerializeObject(array, Formatting.Indented);
		string intarray = JsonConvert.SerializeObject(ints, Formatting.Indented);
		string cosmeticsarray = JsonConvert.SerializeObject(GameManager.CosmeticIds, Formatting.Indented);
		string abilitylist = JsonConvert.SerializeObject(Ability.unlocked, Formatting.Indented);
		
		// These three lines stay plain text; PreviewSlot skips exactly three lines to reach the
		// encrypted block.
		save.StoreLine(GameManager.username);
		save.StoreLine(GameManager.customskinpath);
		save.StoreLine(GameManager.usecustomskin.ToString());
		
		
		//protect some values;
		using (Aes myAes = Aes.Create())
		{
			myAes.BlockSize = 128;
			byte[] skinstring = EncryptString(GameManager.currSkin.ToString(), myAes.Key, myAes.IV);
			byte[] cosmeticsstring = EncryptString(cosmeticsarray, myAes.Key, myAes.IV);
			byte[] savestring = EncryptString(savearray, myAes.Key, myAes.IV);
			byte[] intstring = EncryptString(intarray, myAes.Key, myAes.IV);
			byte[] emerodstring = EncryptString(GameManager.emerodcount.ToString(), myAes.Key, myAes.IV);
			byte[] npoints = EncryptString(EmotionManager.npoints.ToString(), myAes.Key, myAes.IV);
			byte[] hpoints = EncryptString(EmotionManager.hpoints.ToString(), myAes.Key, myAes.IV);
			byte[] apoints = EncryptString(EmotionManager.apoints.ToString(), myAes.Key, myAes.IV);
			byte[] spoints = EncryptString(EmotionManager.spoints.ToString(), myAes.Key, myAes.IV);
			byte[] lpoints = EncryptString(EmotionManager.lpoints.ToString(), myAes.Key, myAes.IV);
			byte[] zpoints = EncryptString(EmotionManager.zpoints.ToString(), myAes.Key, myAes.IV);
			byte[] lastscene = EncryptString(GameManager.lastscene, myAes.Key, myAes.IV);
			byte[] aslist = EncryptString(abilitylist, myAes.Key, myAes.IV);
			
			//key & iv
			
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				using Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\KAI");
				rKey.SetValue("Kitten" + saveSlot.ToString(), myAes.Key, Microsoft.Win32.RegistryValueKind.Binary);
				rKey.SetValue("Love" + saveSlot.ToString(), myAes.IV, Microsoft.Win32.RegistryValueKind.Binary);
			}
			else
			{
				// The key file holds two Base64 lines, key first then IV, matching the read order
				// in loadData and PreviewSlot.
				var key = FileAccess.Open("user://key" + saveSlot.ToString() + ".adoration", FileAccess.ModeFlags.Write);
				key.StoreLine(Convert.ToBase64String(myAes.Key));
				key.StoreLine(Convert.ToBase64String(myAes.IV));
				key.Close();
			}
			
			// After the three plain lines come 14 more: emerods, cosmetics, skin, the six points
			// in n,h,a,s,l,z order, last scene, abilities, flags, play time and ints, for 17 lines
			// in all.
			save.StoreLine(Convert.ToBase64String(emerodstring));
			save.StoreLine(Convert.ToBase64String(cosmeticsstring));
			save.StoreLine(Convert.ToBase64String(skinstring));
			save.StoreLine(Convert.ToBase64String(npoints));
			save.StoreLine(Convert.ToBase64String(hpoints));
			save.StoreLine(Convert.ToBase64String(apoints));
			save.StoreLine(Convert.ToBase64String(spoints));
			save.StoreLine(Convert.ToBase64String(lpoints));
			save.StoreLine(Convert.ToBase64String(zpoints));
			save.StoreLine(Convert.ToBase64String(lastscene));
			
			save.StoreLine(Convert.ToBase64String(aslist));
			save.StoreLine(Convert.ToBase64String(savestring));
			// Play time is stored as Base64 of the raw bytes, without encryption, so previews can
			// show it directly.
			save.StoreLine(Convert.ToBase64String(GameManager.time));
			save.StoreLine(Convert.ToBase64String(intstring));
		}
		save.Close();
	}

	/// <summary>
	/// No encryption and no debug check. Formatting.None keeps each JSON value on one line, which
	/// matters because LoadAndroid reads each value with a single GetLine. Here zpoints comes
	/// before lpoints, unlike the desktop order.
	/// </summary>
	public static void SaveAndroid()
	{
		SaveSettings();
		var save = FileAccess.Open("user://mobile" + saveSlot.ToString() + ".adoration", FileAccess.ModeFlags.Write);
		save.StoreLine(GameManager.username);
		save.StoreLine(GameManager.currSkin.ToString());
		save.StoreLine(GameManager.emerodcount.ToString());
		save.StoreLine(JsonConvert.SerializeObject(array, Formatting.None));
		save.StoreLine(JsonConvert.SerializeObject(Ability.unlocked, Formatting.None));
		save.StoreLine(JsonConvert.SerializeObject(GameManager.CosmeticIds, Formatting.None));
		save.StoreLine(EmotionManager.npoints.ToString());
		save.StoreLine(EmotionManager.hpoints.ToString());
		save.StoreLine(EmotionManager.apoints.ToString());
		save.StoreLine(EmotionManager.spoints.ToString());
		save.StoreLine(EmotionManager.zpoints.ToString());
		save.StoreLine(EmotionManager.lpoints.ToString());
		save.StoreLine(GameManager.lastscene);
		
		save.StoreLine(Convert.ToBase64String(GameManager.time));
		
		save.StoreLine(JsonConvert.SerializeObject(ints, Formatting.None));
		
		save.Close();
	}

	/// <summary>
	/// Resets in-memory state only; nothing is written until the next SaveData. customskinpath is
	/// left unchanged.
	/// </summary>
	public static void ResetData()
	{
		EmotionManager.resetEmotions();
		// Godot's RandRange on ints includes both ends, giving names such as "Kitten0" through
		// "Kitten999".
		GameManager.username = "Kitten" + GD.RandRange(0, 999).ToString(); //make random username
			
		// Clears in place, so array keeps its current length.
		for (int i = 0; i < array.Length; i++) //set all flags to false
		{
			array[i] = false;
		}
		GameManager.emerodcount = 0;
		GameManager.currSkin = 0;
		GameManager.usecustomskin = false;
		GameManager.lastscene = string.Empty;
		// CosmeticIds and time are cleared in place, so both must already hold at least three
		// entries.
		GameManager.CosmeticIds[0] = 0;
		GameManager.CosmeticIds[1] = 0;
		GameManager.CosmeticIds[2] = 0;
		GameManager.time[0] = 0;
		GameManager.time[1] = 0;
		GameManager.time[2] = 0;
		ints = new int[15];
		// A new slot starts with these eight abilities unlocked.
		Ability.unlocked = new List<Ability.Equip>() { Ability.Equip.Pickup, Ability.Equip.Heartwand, Ability.Equip.Flight, Ability.Equip.Spherewand, 
			Ability.Equip.Cubewand, Ability.Equip.Coaster, Ability.Equip.Marker, Ability.Equip.Rifle };
	}
	
	/// <summary>
	/// Has no try of its own. loadData calls it inside its try, so a parse failure there still ends
	/// in ResetData.
	/// </summary>
	public static void LoadAndroid(byte slot)
	{
		using var save = FileAccess.Open("user://mobile" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
		if (save == null) return;
		GameManager.username = save.GetLine();
		GameManager.currSkin = byte.Parse(save.GetLine());
		GameManager.emerodcount = ushort.Parse(save.GetLine());
		array = JsonConvert.DeserializeObject<bool[]>(save.GetLine());
		Ability.unlocked = JsonConvert.DeserializeObject<List<Ability.Equip>>(save.GetLine());
		GameManager.CosmeticIds = JsonConvert.DeserializeObject<byte[]>(save.GetLine());
		EmotionManager.npoints = byte.Parse(save.GetLine());
		EmotionManager.hpoints = byte.Parse(save.GetLine());
		EmotionManager.apoints = byte.Parse(save.GetLine());
		EmotionManager.spoints = byte.Parse(save.GetLine());
		EmotionManager.zpoints = byte.Parse(save.GetLine());
		EmotionManager.lpoints = byte.Parse(save.GetLine());
		// Run only after all six point values are assigned, since it works from them.
		EmotionManager.findDominant();
		GameManager.lastscene = save.GetLine();
		
		string lasttime = save.GetLine();
		// An empty line leaves the current play time in place.
		if (lasttime != string.Empty) GameManager.time = Convert.FromBase64String(lasttime);
		
		ints = JsonConvert.DeserializeObject<int[]>(save.GetLine());
	}

	/// <summary>
	/// Reads all 17 lines first, fetches the slot's key and IV, then decrypts and parses each
	/// field. Any exception along the way lands in the catch and resets progress.
	/// </summary>
	public static void loadData(byte slot = 0)
	{
		try
		{
			if (OS.GetName() == "Android") { LoadAndroid(slot); return; }

			// A missing slot file returns with current state untouched and no reset.
			using var save = FileAccess.Open("user://kitten" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
			if (save == null) return;
			GameManager.username = save.GetLine();
			GameManager.customskinpath = save.GetLine();
			GameManager.usecustomskin = bool.Parse(save.GetLine());
			string emerodstring = save.GetLine();
			string cosmeticsstring = save.GetLine();
			string skinstring = save.GetLine();
			string npoints = save.GetLine();
			string hpoints = save.GetLine();
			string apoints = save.GetLine();
			string spoints = save.GetLine();
			string lpoints = save.GetLine();
			string zpoints = save.GetLine();
			string lastscene = save.GetLine();
			string abilitystring = save.GetLine();
			string savestring = save.GetLine();
			string lasttime = save.GetLine();
			string intstring = save.GetLine();
			// Play time is not encrypted, so it is applied before the key is even fetched.
			if (lasttime != string.Empty) GameManager.time = Convert.FromBase64String(lasttime);
			Microsoft.Win32.RegistryKey rKey;
			byte[] key;
			byte[] _IV;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// OpenSubKey returns null when the key is absent, so the GetValue calls then throw
				// and the catch resets progress.
				rKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\KAI");
				key = (byte[])rKey.GetValue("KITTEN" + slot.ToString());
				_IV = (byte[])rKey.GetValue("LOVE" + slot.ToString());
			}
			else
			{
				using var load = FileAccess.Open("user://key" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
				if (load != null)
				{
					key = Convert.FromBase64String(load.GetLine());
					_IV = Convert.FromBase64String(load.GetLine());
					load.Close();
				}
				else
				{
					// Unlike a missing registry entry, a missing key file returns quietly and
					// keeps the current state.
					return;
				}
			}
			using (Aes myAes = Aes.Create())
			{
				myAes.BlockSize = 128;
				// Key and IV come from storage here instead of being generated, and must be the
				// pair written by the same slot's last save.
				myAes.Key = key;
				myAes.IV = _IV;
				byte[] encryptedarray = Convert.FromBase64String(savestring);
				byte[] encryptedemerod = Convert.FromBase64String(emerodstring);
				byte[] encryptedskin = Convert.FromBase64String(skinstring);
				byte[] encryptedcosmetics = Convert.FromBase64String(cosmeticsstring);
				
				byte[] encryptednpoints = Convert.FromBase64String(npoints);
				byte[] encryptedhpoints= Convert.FromBase64String(hpoints);
				byte[] encryptedapoints = Convert.FromBase64String(apoints);
				byte[] encryptedspoints = Convert.FromBase64String(spoints);
				byte[] encryptedlpoints = Convert.FromBase64String(lpoints);
				byte[] encryptedzpoints = Convert.FromBase64String(zpoints);
				byte[] encryptedlastscene = Convert.FromBase64String(lastscene);
				byte[] encryptedints = Convert.FromBase64String(intstring);

				// DecryptString returns null when decryption fails, so the Parse and
				// Deserialize calls that follow throw and the catch below resets all progress.
				savestring = DecryptString(encryptedarray, myAes.Key, myAes.IV);
				intstring = DecryptString(encryptedints, myAes.Key, myAes.IV);
				
				
				GameManager.emerodcount = ushort.Parse(DecryptString(encryptedemerod, myAes.Key, myAes.IV));
				GameManager.currSkin = byte.Parse(DecryptString(encryptedskin, myAes.Key, myAes.IV));
				
				GameManager.CosmeticIds = JsonConvert.DeserializeObject<byte[]>(DecryptString(encryptedcosmetics, myAes.Key, myAes.IV));
				byte[] encryptedas = Convert.FromBase64String(abilitystring);
				Ability.unlocked = JsonConvert.DeserializeObject<List<Ability.Equip>>(DecryptString(encryptedas, myAes.Key, myAes.IV));

				EmotionManager.npoints = byte.Parse(DecryptString(encryptednpoints, myAes.Key, myAes.IV));
				EmotionManager.hpoints = byte.Parse(DecryptString(encryptedhpoints, myAes.Key, myAes.IV));
				EmotionManager.apoints = byte.Parse(DecryptString(encryptedapoints, myAes.Key, myAes.IV));
				EmotionManager.spoints = byte.Parse(DecryptString(encryptedspoints, myAes.Key, myAes.IV));
				EmotionManager.lpoints = byte.Parse(DecryptString(encryptedlpoints, myAes.Key, myAes.IV));
				EmotionManager.zpoints = byte.Parse(DecryptString(encryptedzpoints, myAes.Key, myAes.IV));
				GameManager.lastscene = DecryptString(encryptedlastscene, myAes.Key, myAes.IV);
				// Called after the six points are decrypted, because the dominant emotion depends
				// on them.
				EmotionManager.findDominant();
				
			}
			// The flags and tracked values are deserialized into locals first and assigned only
			// after both succeed, so a bad line (an empty one gives null) leaves the old arrays in
			// place until ResetData runs.
			bool[] loadedflags = JsonConvert.DeserializeObject<bool[]>(savestring) ?? throw new FormatException();
			
			int[] loadedints = JsonConvert.DeserializeObject<int[]>(intstring) ?? throw new FormatException();
			array = loadedflags;
			ints = loadedints;
			GD.Print(string.Join("", ints));

			save.Close();
			// Loaded last, after save.Close. A failure here is also caught and resets all
			// progress.
			if (GameManager.usecustomskin == true)
			{
				GameManager.customskin = KaiMultiplayer.LoadCustomSkin(GameManager.customskinpath);
			}
		}
		catch (Exception)
		{
			GameManager.PrintDebug("Failed to load data.", GameManager.OutputType.Error);
			ResetData();
		}
	}
	
	/// <summary>
	/// Uses .NET's default AES mode and padding (CBC, PKCS7). StreamWriter writes UTF-8, so a
	/// 5-character string such as "12345" pads to one 16-byte block, which becomes 24 Base64
	/// characters.
	/// </summary>
	static byte[] EncryptString(string input, byte[] key, byte[] IV)
	{
		byte[] encrypted;
		using (Aes aesAlg = Aes.Create())
		{
			aesAlg.Key = key;
			aesAlg.IV = IV;

			// Create an encryptor to perform the stream transform.
			ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

			// Create the streams used for encryption.
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream csEncrypt = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
				{
					using (StreamWriter writer = new StreamWriter(csEncrypt))
					{
						writer.Write(input);
					}
					// Read only after the writer is disposed: disposing it closes the
					// CryptoStream, which flushes the final padded block. Reading earlier would
					// lose that block.
					encrypted = memoryStream.ToArray();
				}
			}
		}

		// Return the encrypted bytes from the memory stream.
		return encrypted;
	}
	/// <summary>
	/// Mirrors EncryptString with the same key and IV. Any exception, such as a wrong key or a bad
	/// key length, is logged and turned into a null return rather than thrown.
	/// </summary>
	static string DecryptString(byte[] input, byte[] key, byte[] IV)
	{
		try
		{
			string content = string.Empty;
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = key;
				aesAlg.IV = IV;

				// Create a decrytor to perform the stream transform.
				ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

				// Create the streams used for decryption.
				using (MemoryStream memoryStream = new MemoryStream(input))
				{
					using (CryptoStream msDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader sr = new StreamReader(msDecrypt))
						{
							content = sr.ReadToEnd();
						}
					}
				}
			}

			return content;
		}
		catch (Exception e)
		{
			GD.Print("DECRYPT FAILED " + e.Message);
			GameManager.PrintDebug("Decryption failed! " + e.Message, GameManager.OutputType.Standard);
			return null;
		}
	}

	/// <summary>
	/// Parses each line up to play time in SaveAndroid's order, mostly to step past them; a
	/// malformed line throws to PreviewSlot's catch. An empty play-time line returns null, as for a
	/// missing slot.
	/// </summary>
	public static SlotPreview PreviewSlotAndroid(byte slot)
	{
		using var save = FileAccess.Open("user://mobile" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
		if (save == null) return null;
		save.GetLine();
		byte.Parse(save.GetLine());
		ushort emerods = ushort.Parse(save.GetLine());
		
		JsonConvert.DeserializeObject<bool[]>(save.GetLine());
		JsonConvert.DeserializeObject<List<Ability.Equip>>(save.GetLine());
		JsonConvert.DeserializeObject<byte[]>(save.GetLine());
		byte.Parse(save.GetLine());
		byte.Parse(save.GetLine());
		byte.Parse(save.GetLine());
		byte.Parse(save.GetLine());
		byte.Parse(save.GetLine());
		byte.Parse(save.GetLine());
		save.GetLine();
		string lasttime = save.GetLine();
		byte[] playtime;
		if (lasttime != string.Empty) playtime = Convert.FromBase64String(lasttime);
		else return null;
		return new SlotPreview() { emerodcount = emerods, time = playtime };
	}
	
	/// <summary>
	/// Returns null when the slot file or the non-Windows key file is missing, and a real preview
	/// on success. Any exception, including an absent registry key, gives a preview with zero
	/// emerods and a 3-byte zeroed time instead of null.
	/// </summary>
	public static SlotPreview PreviewSlot(byte slot)
	{
		try
		{
		if (OS.GetName() == "Android") { return PreviewSlotAndroid(slot); }
		SlotPreview s = new SlotPreview();
		using var save = FileAccess.Open("user://kitten" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
			if (save == null) return null;
			for (int i = 0; i < 3; i++) { save.GetLine(); }
			string encryptedcount = save.GetLine();
			for (int i = 0; i < 8; i++)
			{
				save.GetLine();
			}
			string lastscene = save.GetLine();
			save.GetLine();
			save.GetLine();
			byte[] playtime = Convert.FromBase64String(save.GetLine());
			byte[] _key;
			byte[] _IV;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				var rKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\KAI");
				_key = (byte[])rKey.GetValue("KITTEN" + slot.ToString());
				_IV = (byte[])rKey.GetValue("LOVE" + slot.ToString());
			}
			else
			{
				using var load = FileAccess.Open("user://key" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
				if (load != null)
				{
					_key = Convert.FromBase64String(load.GetLine());
					_IV = Convert.FromBase64String(load.GetLine());
					load.Close();
				}
				else
				{
					return null;
				}
			}
			using (Aes myAes = Aes.Create())
			{
				myAes.BlockSize = 128;
				myAes.Key = _key;
				myAes.IV = _IV;
				
				byte[] encryptedemerod = Convert.FromBase64String(encryptedcount);
				
				s = new SlotPreview() { emerodcount = ushort.Parse(DecryptString(encryptedemerod, myAes.Key, myAes.IV)), time = playtime };
			}
			return s;
		}
		catch (Exception e) {
			GD.Print("SLOT PREVIEW FAILED " + e.Message);
			return new SlotPreview() { emerodcount = 0, time = new byte[3] }; 
		}
	}

	public SlotPreview previewSlotAndroid(byte slot)
	{
		var save = FileAccess.Open("user://kitten" + slot.ToString() + ".adoration", FileAccess.ModeFlags.Read);
		return null;
	}
	
	/// <summary>
	/// Saves only when the flag actually changes, so repeated calls for a flag that is already set
	/// cost no disk write. In debug mode nothing is saved, even on Android.
	/// </summary>
	public static void SetFlagTrue(Flags.Saves flag)
	{
		if (array[(int)flag] == false)
		{
			array[(int)flag] = true;
			if (GameManager.debug == false) { SaveData(); }
		}
	}
	/// <summary>
	/// Same change-only save rule as SetFlagTrue.
	/// </summary>
	public static void SetFlagFalse(Flags.Saves flag)
	{
		if (array[(int)flag] == true)
		{
			array[(int)flag] = false;
			if (GameManager.debug == false) { SaveData(); }
		}
	}
	
}
/// <summary>
/// Returned by the preview methods to summarize a slot without loading it. emotion is not set by
/// any method in this class.
/// </summary>
public class SlotPreview
{
	public EmotionManager.Emotion emotion;
	public int emerodcount;
	/// <summary>
	/// Raw play-time bytes as stored, decoded from Base64 but otherwise not interpreted here.
	/// </summary>
	public byte[] time;
}
