/*
 * Numeric keypad overlay: digits are appended to a label, and once the entry reaches Code's length
 * it reports success or failure and frees itself a second later. GameManager.hascontrol stays
 * false from _Ready until _ExitTree restores it.
 */
using Godot;

public partial class KeyPad : Control
{
    private RichTextLabel TextInputLabel;
    public string Code = "4545";

    [Signal]
    public delegate void CodeCompleteEventHandler();

    public override void _Ready()
    {
        var audioManager = GetNode<AudioManager>("/root/AudioManager");
        GameManager.hascontrol = false;
        Input.MouseMode = Input.MouseModeEnum.Visible;

        TextInputLabel = GetNode<RichTextLabel>("ColorRect/Label");
        var parent = GetNode<Node>("ColorRect/GridContainer");

        // Only Button children get hover and press sounds; other nodes in the grid are skipped.
        foreach (Node child in parent.GetChildren())
        {
            if (child is Godot.Button)
            {
                Godot.Button button = child as Godot.Button;
                button.Pressed += () => audioManager.Play((int)AudioManager.Ids.MenuSelect, 1, 0, 5);
                button.MouseEntered += () => audioManager.Play((int)AudioManager.Ids.MenuHover, 1, 0, 5);
            }
        }
    }

    private void GetInput(int num)
    {
        var text = TextInputLabel.Text;

        if (text.Length < Code.Length)
        {
            TextInputLabel.Text = text.Insert(text.Length, num.ToString());
        }

        // With Code "4545", entering 4, 5, 4, 6 gives "4546", which is not a match but is full
        // length, so it shows Incorrect.
        if (TextInputLabel.Text == Code)
        {
            TextInputLabel.Text = "[color=green]Correct[/color]";
            EmitSignal(SignalName.CodeComplete);
            // The true argument lets the timer run while the tree is paused.
            GetTree().CreateTimer(1, true, false, false).Timeout += QueueFree;
        }
        else if (TextInputLabel.Text.Length == Code.Length)
        {
            TextInputLabel.Text = "[color=red]Incorrect[/color]";
            GetTree().CreateTimer(1, true, false, false).Timeout += QueueFree;
        }
    }

    public override void _ExitTree()
    {
        GameManager.hascontrol = true;
    }
}
