/*
 * Toggles a tunnel gate, found by absolute path, and mirrors its state in the UnlockedCityGate
 * flag. On load, a saved true flag replays Press so the gate opens again.
 */
using Godot;

public partial class GateButton : Button
{
    private Node3D gate;
	public override void _Ready()
	{
		base._Ready();
		gate = GetNodeOrNull<Node3D>("/root/Factory/NavigationRegion3D/Tunnel/Bars");

        if (Flags.array[(int)Flags.Saves.UnlockedCityGate] == true)
        {
            Press();
        }
	}
	
	/// <summary>
	/// Opening hides the gate and lowers it 30 units, and closing reverses both. If no gate is
	/// found, nothing changes.
	/// </summary>
	protected override void Press() {
		if (gate != null)
		{
			if (gate.Visible)
			{
                gate.Visible = false;
						gate.Position = new Vector3(gate.Position.X, gate.Position.Y - 30, gate.Position.Z);
						Flags.array[(int)Flags.Saves.UnlockedCityGate] = true;
			}
			else
			{
                gate.Visible = true;
						gate.Position = new Vector3(gate.Position.X, gate.Position.Y + 30, gate.Position.Z);
						Flags.array[(int)Flags.Saves.UnlockedCityGate] = false;
			}
		}
	}
}
