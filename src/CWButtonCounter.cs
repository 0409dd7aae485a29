/*
 * Counts presses reported by its child buttons; on exactly the third press it tweens the Bars node
 * 30 units down over 3 seconds.
 */
using Godot;
public partial class CWButtonCounter : Node
{
	public byte pressed;

	public void IncreasePressed()
	{
		pressed++;
		if(pressed == 3)
		{
			Node3D bars = GetTree().CurrentScene.GetNode<Node3D>("NavigationRegion3D/Terrain/Cloudchamber/Bars");
			GetTree().CreateTween().TweenProperty(bars, "position", new Vector3(bars.Position.X, bars.Position.Y -30 , bars.Position.Z), 3);
		}
	}
}
