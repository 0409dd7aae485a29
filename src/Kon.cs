using Godot;

/// <summary>
/// Különböző szcéna path-okat tartalmaz.
/// </summary>
public class Kon
{
	/// <summary>
	/// Körön kívüli környezet szcéna.
	/// </summary>
	public const string outside = "uid://catiwfn1elcm3";

	/// <summary>
	/// Capture The Flag szcéna.
	/// </summary>
	public const string ctf = "uid://bo7k4y3eji1hn";

	/// <summary>
	/// Döglött játékos szcéna.
	/// </summary>
	public const string fakeplayer = "uid://cegh28mb37xdw";

	/// <summary>
	/// Rakéta szcéna.
	/// </summary>
	public const string missile = "uid://cb06tw272gxqo";

	/// <summary>
	/// Floater szcéna.
	/// </summary>
	public const string floater = "uid://c4ua1iq8wkhlh";

	/// <summary>
	/// Confettiball szcéna.
	/// </summary>
	public const string confettiball = "uid://o88hgm8b008r";

	/// <summary>
	/// Opciók szcéna.
	/// </summary>
	public const string options = "uid://bex0pj3mns8qw";
}
