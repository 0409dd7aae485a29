using Godot;
using KAI.Data;

public partial class TheEnd : levelinit
{
}
