using Godot;

public partial class EmotionEvents : Node3D
{
}
