using Godot;

[ScriptPath("res://Scripts/minor/FakePlayer.cs")]
public partial class FakePlayer : CharacterBody3D
{
}
