using System;

/// <summary>
/// Biztosítja egy képesség adatait.
/// </summary>
public class AbilityEventArgs : EventArgs
{
	/// <summary>
	/// A képesség shaderének azonosítója.
	/// </summary>
	public int id { get; set; }
}
