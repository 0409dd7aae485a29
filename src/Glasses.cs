/*
 * Shows a glasses mesh picked by a byte index into GlassesPaths, whose 30 entries line up with the
 * 30 Types values. Outside the editor, a non-remote instance loads the saved choice when it
 * becomes ready. SwapGlasses can record the choice and replaces the mesh.
 */
using Godot;
using System;

[Tool]
public partial class Glasses : MeshInstance3D
{
	public enum Types
	{
		None,
		Shades,
		Nerd,
		Pink,
		Blue,
		Green,
		Cool,
		Yellow,
		RedGreen,
		WhiteGreen,
		WhiteRed,
		WhiteWhite,
		RedRed,
		WhiteBlue,
		WhiteRed2,
		MLGWhite,
		BlueBlue,
		ClearGreen,
		WhiteRed3,
		WhitePink,
		WhiteBlue2,
		HippieGreen,
		BlackGreen,
		WhiteGreenRed,
		RedBlack,
		GreyBlue,
		WhiteGrey,
		CyanGrey,
		Yellow2,
		Eyecover
	};

	/// <summary>
	/// When true, _Ready does not load the saved choice, and the mesh stays as it is until
	/// SwapGlasses is called.
	/// </summary>
	[Export] private bool remote;
	
	/// <summary>
	/// Indexed by the Types value. Entry 0 belongs to None and is never loaded, because SwapGlasses
	/// handles 0 on its own.
	/// </summary>
	public static readonly string[] GlassesPaths = [
		"", 
		"uid://dwqudpdqvauf0",
		"uid://d1bmacpp8md3d",
		"uid://bj1813yf5kmd2",
		"uid://1u3rn2mhyl8s",
		"uid://dokcgxtkl763b",
		"uid://bmim0wyaf63rv",
		"uid://sqg0vimam6rw",
		"uid://dpcqoxro8dkf3",
		"uid://cru574dcrccib",
		"uid://b4j4j0p7t4c0a",
		"uid://bjw46nslgq5yp",
		"uid://ydbms4gttkvp",
		"uid://864iqa3vkh8a",
		"uid://8h3aui0d8tw0",
		"uid://boenext5um6wq",
		"uid://o3icthhy2cwo",
		"uid://gvghd1eioboh",
		"uid://bnwhj53jko21l",
		"uid://33gel3sjjgys",
		"uid://dqersqf58fa82",
		"uid://msrwvhi5p1b5",
		"uid://c288g7kxyajpy",
		"uid://yk3wpvbcgudt",
		"uid://c3k5kqah7muj0",
		"uid://cldxdfts1g203",
		"uid://bqh14o3cc1j1w",
		"uid://c5x74l8ex6ofx",
		"uid://b5k0w2267lojk",
		"uid://svkspiruy5qv"
	];
	public override void _Ready()
	{
		if (!remote && !Engine.IsEditorHint())
		{
			SwapGlasses(GameManager.CosmeticIds[2], true);
		}
	}

	/// <summary>
	/// newtype is used as an index into GlassesPaths without a check, so it must be below 30. When
	/// forme is false, the saved choice in CosmeticIds[2] is left alone.
	/// </summary>
	public void SwapGlasses(Byte newtype, bool forme = true)
	{
		if (forme)
		{
			GameManager.CosmeticIds[2] = newtype;
		}

		if (newtype != 0)
		{
			// Reuse returns the cached mesh if it is already loaded, so swapping back and forth
			// does not reload it.
			Mesh = ResourceLoader.Load<ArrayMesh>(GlassesPaths[newtype], null, ResourceLoader.CacheMode.Reuse);
		}
		else
		{
			Mesh = new PlaceholderMesh();
		}
	}
}
