/*
 * Attacks on a delay: attackAnim plays the sighted sound and schedules Attack two seconds later,
 * then Attack deals 1 damage to whatever the ray is hitting and returns the robot to aggressive
 * pursuit.
 */
using Godot;

public partial class robotenemy : Enemy
{

    public override void Animate()
    {

    }
    private AudioStreamPlayer3D sighted;
    private AudioStreamPlayer3D death;
    private bool attacking = false;
    public override void _Ready()
    {
        base._Ready();
		sighted = GetNode<AudioStreamPlayer3D>("Sighted");
        death = GetNode<AudioStreamPlayer3D>("Death");
    }
    public override void attackAnim()
    {
        
        // Repeat calls while a strike is pending return here, so only one timer is queued.
        if (attacking == true)
        {
            return;
        }
      
        sighted.Play(0);
        if (attacking == false)
        {

            GetTree().CreateTimer(2, true, false, false).Timeout += Attack;
        }

        attacking = true;
    }

    public override void deathAnim()
    {
        death.Play(0);
        // Freeing waits for the sound to end so it is not cut off.
        death.Finished += QueueFree;
    }

    public void Attack()
    {
        // A strike still pending when the robot died stays undone, so it neither hits nor revives.
        if (state == States.Dead)
            return;

        if (ray.IsColliding())
        {

            GodotObject body = ray.GetCollider();
            if (body.HasMethod("takeDamage"))
            {
                body.Call("takeDamage", this, 1);
            }

        }
        state = States.Aggressive;
        UpdateTarget();
        attacking = false;
    }
}
