/*
 * Enemy variant that picks animations by state and speed, chooses a random attack animation, and,
 * when given an animation name, applies damage or death.
 */
using Godot;

public partial class LoveMechEnemy : Enemy
{
	public override void deathAnim()
	{
		Animatior.Play("Death");
	}
	public override void Animate()
	{
		// While Attacking, the current attack animation keeps playing; when velocity is zero or hp
		// is 0 or below, Dance plays.
		if(state != States.Attacking){
			if(Velocity != Vector3.Zero && hp > 0){
				if(state == States.Aggressive){
					Animatior.Play("Run");
				}
				else{
					Animatior.Play("Walk");
				}
			}
			else{
				Animatior.Play("Dance");
			}
		}
	}
	public override void _Ready()
	{
		base._Ready();
		state = States.Wandering;
	}
	protected override void _on_target_reached(){
		base._on_target_reached(); 
	}
	public override void attackAnim()
	{
		
		// Both bounds are inclusive, so 0, 1 and 2 each pick one of the three attacks.
		int choice = GD.RandRange(0,2);
		if(choice == 0){
			Animatior.Play("Punch");
		}
		else if (choice == 1){
			Animatior.Play("Shoot");
		}
		else{
			Animatior.Play("Kick");
		}
	}
	public override void Attack(StringName animName)
	{
		// Damage goes to whatever the ray currently hits, then the enemy turns Aggressive and
		// retargets.
		if (animName == "Punch" || animName == "Kick" || animName == "Shoot"){
		if(ray.IsColliding()){
			GodotObject collider = ray.GetCollider();
			if(collider.HasMethod("takeDamage")){
				collider.Call("takeDamage", this, 1);
			}
		}
		state = States.Aggressive;
		UpdateTarget();
		}
		// When Death is named, Death() runs.
		if(animName == "Death"){
			Death();
		}
		
	}

}
