/*
 * Goblin animations for the Enemy base: death, movement and attack clips, plus an Attack callback
 * given an animation name that deals hit damage and runs Death after Die.
 */
using Godot;

public partial class GoblinEnemy : Enemy
{
    public override void deathAnim()
    {
        Animatior.Play("Die");
    }

    public override void Animate()
    {
        if (state != States.Attacking)
        {
            // A goblin that is moving but has no hp left plays Idle rather than Walk or Run.
            if (Velocity != Vector3.Zero && hp > 0)
            {
                if (state == Enemy.States.Aggressive)
                    Animatior.Play("Run");
                else
                    Animatior.Play("Walk");
            }
            else
            {
                Animatior.Play("Idle");
            }
        }
    }

    public override void attackAnim()
    {
        // Stopping first makes Play restart the attack clip even if it is already playing.
        Animatior.Stop();
        Animatior.Play("Attack_000");
    }

    public override void Attack(StringName animName)
    {
        if (animName == "Attack_000")
        {
            if (ray.IsColliding())
            {
                GodotObject c = ray.GetCollider();
                if (c.HasMethod("takeDamage"))
                {
                    c.Call("takeDamage", this, 1);
                }
            }
        }
        // Every animation name resets the state to Aggressive and retargets, including Die just
        // before Death.
        state = States.Aggressive;
        UpdateTarget();
        if(animName == "Die")
            Death();
    }
}
