/*
 * Reports a press to its parent CWButtonCounter, then clears canpress.
 */
using Godot;
public partial class CWButton : Button
{
	protected override void Press()
	{
		((CWButtonCounter)GetParent()).IncreasePressed();
		canpress = false;
	}
}
