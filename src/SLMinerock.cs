using Godot;

public partial class SLMinerock : Minerock
{
	protected override void cleanUp()
	{
		// Needs the level root to be named brisania; each removed rock adds one toward five.
		GetNode<brisania>("/root/brisania").scoreUp();
        QueueFree();
    }
}
