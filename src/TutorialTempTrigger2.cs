using Godot;

public partial class TutorialTempTrigger2 : Area3D
{
	
}
