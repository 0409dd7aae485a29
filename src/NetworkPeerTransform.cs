using System.Text.Json.Serialization;
using Godot;

/// <summary>
/// Biztosítja a hálózati eszközök transzformációs adatait
/// (pozíció, rotáció, nézési irány).
/// </summary>
public class NetworkPeerTransform
{
	/// <summary>
	/// Pozíció (Vector3).
	/// </summary>
	public Vector3 Pos { get; set; }

	/// <summary>
	/// Rotáció (Vector3).
	/// </summary>
	public Vector3 Rot { get; set; }

	/// <summary>
	/// Nézési irány (Vector3).
	/// </summary>
	public Vector3 Look { get; set; }
}
