using System.Text.Json.Serialization;

/// <summary>
/// Biztosítja a hálózati eszközök adatait (névhez, kinézethez tartozó ID-k).
/// </summary>
public class NetworkPeerInfo
{
	/// <summary>
	/// Karakter azonosítója.
	/// </summary>
	public int skin { get; set; }

	/// <summary>
	/// Kalap azonosítója.
	/// </summary>
	public int hat { get; set; }

	/// <summary>
	/// Részecske azonosítója.
	/// </summary>
	public int particle { get; set; }

	/// <summary>
	/// Szemüveg azonosítója.
	/// </summary>
	public int glasses { get; set; }

	/// <summary>
	/// Név.
	/// </summary>
	public string name { get; set; }
}
