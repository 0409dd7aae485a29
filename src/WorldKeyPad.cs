/*
 * Places a world keypad that, on NpcInteract, opens a keypad UI under the scene's UserInterface
 * layer with the exported code, and raises Unlock once that UI reports the code complete.
 */
using Godot;

public partial class WorldKeyPad : StaticBody3D
{
    PackedScene keyPadScene;
    [Export]
    string code;
    CanvasLayer canvasLayer;
    public override void _Ready()
    {
        // Only direct children of the current scene are searched, not deeper nodes.
        canvasLayer = GetTree().CurrentScene.FindChild("UserInterface", false) as CanvasLayer;
        keyPadScene = ResourceLoader.Load<PackedScene>("uid://n7oj33xjkobu");
    }
    void NpcInteract()
    {
        KeyPad keyPad = keyPadScene.Instantiate<KeyPad>();
        keyPad.CodeComplete += () => { EmitSignal(SignalName.Unlock); };
        keyPad.Code = code;
        canvasLayer.AddChild(keyPad);
    }

    [Signal]
    public delegate void UnlockEventHandler();
}
