/*
 * Fish whose _Ready does nothing and whose Animate always plays swim.
 */
using Godot;



public partial class Whale : Fish
{
	public override void _Ready()
	{

	}
	protected override void Animate()
	{
		AP.Play("swim");
	}
}
