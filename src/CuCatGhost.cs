/*
 * Ghost cat that hurts itself on touching a Cross prop and ignores any damage sourced from an
 * Ability.
 */
using Godot;

public partial class CuCatGhost : CuCatNPC
{
	private void _on_body_entered(Node body){
		if (body is Prop && (body as Prop).type == ItemManager.Types.Cross)
		{
			takeDamage(this, 1);
		}
	}

	public override void takeDamage(Godot.Node3D source, int amount)
	{
		if (source is Ability)
		{
			return;
		}
		
		base.takeDamage(source, amount);
	}
}
