using Godot;

public partial class TheEnd : levelinit
{
}
