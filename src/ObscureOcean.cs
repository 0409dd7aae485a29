using Godot;



public partial class ObscureOcean : levelinit
{
}
