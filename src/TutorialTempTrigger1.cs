using Godot;

public partial class TutorialTempTrigger1 : Area3D
{
}
