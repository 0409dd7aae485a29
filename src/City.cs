using Godot;

/// <summary>
/// This is the main script for the City level
/// Should only handle METADATA, not run any code
///
/// All ready logic should be handled in levelinit.cs
///
/// </summary>
public partial class City : levelinit
{

}
