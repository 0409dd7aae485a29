using Godot;

public partial class holidaytown : levelinit
{
}
