/*
 * A goblin dialog NPC that can loop an idle clip, sometimes turns hostile when hurt, and fights
 * with random attacks. Taking damage ends the idle loop and then either makes it hostile to the
 * attacker's first group or makes it flee from the attacker. AnimationFinished drives the rest: it
 * replays the idle clip, deals attack damage through the raycast, and frees the node after Die.
 */
using Godot;
using System;

public partial class GoblinNpc : DialogNPC
{
    #region possiably OP script
    [Export] bool IdleAnimate;
    /// <summary>
    /// The value is stored only if IdleAnimate is already true when it is assigned.
    /// </summary>
    [Export] string idleanim
    {
        get { return idlea; }
        set { SetIdleAnim(value); }
    }

    string idlea;

    [Export] public bool gohostileondamage;
    [Export] private AnimationPlayer Animation;

    /// <summary>
    /// Assigning any value reruns _Ready, and reading always gives true.
    /// </summary>
    [Export] private bool refresh{
        get { return true; }
        set { _Ready(); }
        }
    #endregion

    public override void _Ready()
    {
        // In the editor or outside the tree, only the idle clip below is applied.
        if (!Engine.IsEditorHint() && IsInsideTree())
        {
            base._Ready();
            // The range is inclusive, so this is one chance in seven.
            if (GD.RandRange(0, 6) == 0)
            {
                gohostileondamage = true;
            }

            if(state == State.Hostile)
			{
				GoHostile(1f);
			}
        }
        if (idlea != String.Empty)
        {
            SetIdleAnim(idlea);
        }
    }

    protected override void Attack()
    {
        state = State.Attacking;

        // The range is inclusive, so the three attacks are equally likely.
        int rand = GD.RandRange(0, 2);

        if(rand == 0)
        {
            Animation.Play("Attack_000");
        }else if(rand == 1)
        {
            Animation.Play("Attack_001");
        }
        else
        {
            Animation.Play("Attack_002");
        }
        
    }

    void SetIdleAnim(string newvalue)
    {
        if (IdleAnimate)
        {
            idlea = newvalue;
            // Null while the scene is still assigning exports; _Ready plays it then.
            Animation?.Play(idlea);
        }
    }

    protected override void Animate()
    {
        if(isMoving() && state == State.Default)
        {
            Animation.Play("Walk",-1,1.5f);
        }
        else if(isMoving() && state==State.Hostile)
        {
            Animation.Play("Run", -1, 1.5f);
        }else{
            Animation.Play("Idle_002");
        }
    }

    /// <summary>
    /// The Dead state makes AnimationFinished free the node after Die, unless IdleAnimate is still
    /// set.
    /// </summary>
    protected override void DoDeath()
    {
        EmitSignal(SignalName.Death);
        state = State.Dead;
        Animation.Play("Die");
        switch(GD.RandRange(0, 2))
		{
			case 0:
				AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream3);
                AudioP.Play();
				break;
			case 1:
				AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream4);
                AudioP.Play();
				break;
			case 2:
				AudioP.Stream = AudioM.GetStream(AudioManager.Ids.Scream5);
                AudioP.Play();
				break;
		}
    }

    protected override void damageReaction(Node3D source)
    {
		// Stops AnimationFinished from replaying clips, so attacks and death are handled instead.
		IdleAnimate = false;

        if (gohostileondamage)
        {
            //make the attacker something the enemy can hate!
            if (source is Ability a)
            {
                // An Ability is replaced by its parent node as the attacker.
                source = a.GetParent() as Node3D;
            }
            Godot.Collections.Array<StringName> group = source.GetGroups();
            if (group.Count > 0)
            {
                state = State.Hostile;
                // Only the first group is kept, and HostleAreaEnter checks later bodies against
                // it.
                HostileToGroup = (string)group[0];
                GoHostile(1);
            }
            else
            {
                // With no group to hate, the goblin flees from the source instead.
                state = State.Fleeing;
                NodeToFollow = source;
            }
        }
        else
        {
            state = State.Fleeing;
            NodeToFollow = source;
        }
    }

    protected override void HostleAreaEnter(Node3D body)
    {
        if (body.IsInGroup(HostileToGroup))
        {
            state = State.Hostile;
            GoHostile(1.25f);
        }
    }

    private void AnimationFinished(string animname)
    {
        if (IdleAnimate)
            Animation.Play(animname);
        else
        {
            // Damage lands when the clip ends, on whatever the raycast hits at that moment.
            if (state == State.Attacking && animname.Contains("Attack"))
            {
                if (raycast.IsColliding())
                {
                    GodotObject c = raycast.GetCollider();
                    if (c.HasMethod("takeDamage"))
                    {
                        c.Call("takeDamage", this, 1);
                    }
                }
                state = State.Hostile;
            }
            else if (state == State.Dead && animname == "Die")
            {
                QueueFree();
            }
        }
    }
}
