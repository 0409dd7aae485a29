/*
 * Dresses and drives a cat NPC built on DialogNPC: _Ready applies hat and glasses, then, outside
 * the editor, runs the base setup and may make the cat retaliate. It also tints a copied body
 * material with a skin or override texture. Damage turns it hostile toward the attacker's first
 * group or makes it flee. A punch animation finishing deals the hit through the raycast and
 * returns to Hostile.
 */
using Godot;
using System;

[Tool]
public partial class CuCatNPC : DialogNPC
{
	
	
	[Export] public bool use_skin = false;
	[Export] public byte skin = 0;
	[Export] public Texture2D texoverride = null;
	[Export] public Godot.Color color = new(1, 1, 1, 1);
	[Export] bool IdleAnimate = false;
	string idlea;
	[Export] public bool gohostileondamage = false;
	[Export] public Hat.Hats hat = Hat.Hats.None;
	[Export] public Glasses.Types glasses = Glasses.Types.None;
	/// <summary>
	/// Inspector checkbox used as a button: it always reads true, and ticking it reruns _Ready so
	/// edits show in the editor.
	/// </summary>
	[Export] private bool refresh {
		get
		{
			return true;
		}
		set
		{
			_Ready();
		}
	}

	[Export] AnimationPlayer Animation;

	[Export] private string idleanim
	{
		get
		{
			return idlea;
		}
		set
		{
			SetIdleAnim(value);
		}
	}
	public override void _Ready()
	{
		Hat hatNode = GetNodeOrNull<Hat>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D/hat");
		if (hatNode != null)
			hatNode.SwapHat((byte)hat, false);
		Glasses glassesNode = GetNodeOrNull<Glasses>("RootNode/cu_cat/Skeleton3D/BoneAttachment3D4/glasses");
		if (glassesNode != null)
			glassesNode.SwapGlasses((byte)glasses, false);
		if (!Engine.IsEditorHint() && IsInsideTree())
		{
			base._Ready();
			
			// Integer RandRange is inclusive, so about one cat in seven retaliates even with the
			// export off.
			if (GD.RandRange(0, 6) == 0)
			{
				gohostileondamage = true;
			}
			if (state == State.Hostile)
			{
				GoHostile(1f);
			}
		}

		if (use_skin || texoverride != null)
		{
			MeshInstance3D mesh = GetNode<MeshInstance3D>("RootNode/cu_cat/Skeleton3D/cu_cat_mesh");
			// The copy keeps the texture and tint on this mesh instead of altering the material it
			// held.
			StandardMaterial3D material = mesh.GetSurfaceOverrideMaterial(0).Duplicate(false) as StandardMaterial3D;
			if (texoverride == null)
			{
				material.AlbedoTexture = ResourceLoader.Load<Texture2D>(GameManager.skinsArray[skin], null, ResourceLoader.CacheMode.Reuse);
			}
			else
			{
				material.AlbedoTexture = texoverride;
			}
			material.AlbedoColor = color;
			mesh.SetSurfaceOverrideMaterial(0, material);

		}
		if (idlea != string.Empty)
			SetIdleAnim(idlea);
	}

	protected override void Attack()
	{
		state = State.Attacking;
		if (GD.RandRange(0, 1) == 0)
		{
			Animation.Play("A_punch_R", -1, 1f, false);
		}
		else
		{
			Animation.Play("A_punch_L", -1, 1f, false);
		}
	}

	/// <summary>
	/// The name is stored and played only while IdleAnimate is on; otherwise it is dropped.
	/// </summary>
	private void SetIdleAnim(string newvalue)
	{
		if (IdleAnimate)
		{
			idlea = newvalue;
			Animation.Play(idlea, -1, 1f, false);
		}
	}

	protected override void Animate()
	{
		if (isMoving())
		{
			Animation.Play("A_walk", -1, 1.5f, false);
		}
		else
		{
			Animation.Play("A_idle", -1, 1f, false);
		}
	}

	protected override void damageReaction(Node3D source)
	{
		// Once hit, the idle loop stays off for good.
		IdleAnimate = false;
		if (gohostileondamage)
		{
			// Damage from an Ability is blamed on the Ability's parent.
			if (source is Ability)
				source = ((Ability)source).GetParent() as Node3D;
			if (!source.IsInGroup(HostileToGroup))
			{
				Godot.Collections.Array<StringName> groups = source.GetGroups();
				// An attacker with no groups is set as the node to flee from, although GoHostile
				// still runs after.
				if (groups.Count > 0)
					HostileToGroup = groups[0];
				else
				{
					state = State.Fleeing;
					NodeToFollow = source;
				}
			}
			GoHostile(1f);
		}
		else
		{
			state = State.Fleeing;
			NodeToFollow = source;
		}
	}

	/// <summary>
	/// Replays the same clip while IdleAnimate is on. After a punch, whatever the raycast touches
	/// takes 1 damage, if it has takeDamage.
	/// </summary>
	void AnimationFinished(string animname)
	{
		if (IdleAnimate)
			Animation.Play(animname, -1, 1, false);
		else if(state == State.Attacking && animname.Contains("A_punch"))
		{
			if (raycast.IsColliding())
			{
				GodotObject collider = raycast.GetCollider();
				if (collider.HasMethod("takeDamage"))
				{
					collider.Call("takeDamage", this, 1);
				}
			}
			state = State.Hostile;
		}
			
	}
}
