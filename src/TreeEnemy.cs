/*
 * Picks the tree enemy's animations and reacts to a named animation: Attack damages whatever the
 * ray hits, Dying calls Death.
 */
using Godot;

public partial class TreeEnemy : Enemy
{
	public override void deathAnim()
	{
		Animatior.Play("Dying");
	}

	public override void Animate()
	{
		// Attacking keeps its current animation untouched.
		if (state != States.Attacking)
		{
			if (Velocity!=Vector3.Zero && hp>0)
			{
				Animatior.Play("Walk");
			}
			else
			{
				Animatior.Play("Melee_Hold");
			}
		}
	}
	public override void attackAnim()
	{
		Animatior.Play("Attack");
	}

	public override void Attack(StringName animName)
	{
		if(animName == "Attack"&&ray.IsColliding())
		{
			GodotObject body = ray.GetCollider();
			if(body.HasMethod("takeDamage")){
				body.Call("takeDamage", this, 1);
			}
		}
		// Every animation name resets the state to Aggressive and retargets, Dying included.
		state=States.Aggressive;
		UpdateTarget();

		if(animName == "Dying")
		{
			Death();
		}

	}
}
