/*
 * Shows the trophy when the shelf loads if the race was won.
 */
using Godot;

public partial class Shelf : MeshInstance3D
{
	[Export] private Node3D Trophy;

	public override void _Ready(){
		if (Flags.array[(int)Flags.Saves.WonTheRace] == true)
		{
			Trophy.Visible = true;
		}
	}

}
