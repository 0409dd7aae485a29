using Godot;

public partial class CyberSpaceInit : levelinit
{

}
