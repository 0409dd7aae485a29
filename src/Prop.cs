/*
 * A physics prop whose kind and scale select its mass, pickability, mesh, convex collision shape,
 * physics material and impact sound from ItemManager tables. Meshes, collision shapes and sounds
 * are cached in ItemManager's shared dictionaries keyed by type, so props of one type reuse one
 * resource. InitType runs on entering the tree and again in the editor whenever the exported type
 * or scale changes. At runtime, holders steer the body through UpdateV and UpdateTV, which
 * _IntegrateForces applies each physics step, and that step also plays the impact sound and may
 * raise AudioAlert.
 */
using Godot;
using System;

[Tool]
public partial class Prop : RigidBody3D
{
	[Export]
	private Godot.Collections.Array<Material> MaterialOverrides = new Godot.Collections.Array<Material>();

	public ItemManager.Types type;
	public float scale = 1.0f;

	/// <summary>
	/// Multiplier for the held velocity: UpdateV((0.5, 0, 0)) gives a linear velocity of (10, 0,
	/// 0).
	/// </summary>
	private const int MaxSpeed = 20;
	private Vector3 linear_vel = Vector3.Zero;
	private Vector3 temp_vel = Vector3.Zero;
	/// <summary>
	/// True while contact persists, so the impact sound plays once per new contact, not every step.
	/// </summary>
	private bool played;
	private AudioStreamPlayer3D _audioStreamPlayer3D;

	protected MeshInstance3D mesh;
	protected CollisionShape3D col;

	public bool CanBePicked;


	[Export]
	ItemManager.Types itemtype
	{
		get { return type; }
		set { SetType(value); }
	}

	[Export]
	private float ItemScale
	{
		get { return scale; }
		set { SetScale(value); }
	}

	public override void _EnterTree()
	{
		InitType();
	}

	private void InitType()
	{
		mesh = GetNode<MeshInstance3D>("MeshInstance3D");
		col = GetNode<CollisionShape3D>("CollisionShape3D");

		// In the editor an unset prop stays blank; at runtime it becomes a random type from enum
		// values 7 to 15 inclusive.
		if (type == ItemManager.Types.None)
		{
			if (Engine.IsEditorHint())
			{
				return;
			}

			type = (ItemManager.Types)GD.RandRange(7, 15);
		}

		Mass = ItemManager.PropDataArray[(int)type].Weight;
		CanBePicked = ItemManager.PropDataArray[(int)type].CanBePicked;

		Mesh meshModel;
		// In the editor the mesh is reloaded even when cached, so edited model files show up.
		if (ItemManager.Meshes.ContainsKey((int)type) && !Engine.IsEditorHint())
		{
			meshModel = ItemManager.Meshes[(int)type];
		}
		else
		{
			ItemManager.Meshes[(int)type] = ResourceLoader.Load<Mesh>(ItemManager.PropDataArray[(int)type].ModelPath);
			meshModel = ItemManager.Meshes[(int)type];
		}

		if (ItemManager.CollisionShapes.ContainsKey((int)type))
		{
			col.Shape = ItemManager.CollisionShapes[(int)type];
		}
		else
		{
			ItemManager.CollisionShapes[(int)type] = meshModel.CreateConvexShape(true, true);
			col.Shape = ItemManager.CollisionShapes[(int)type];
			// The margin is set only when the shape is first built; later props of this type reuse
			// the shared shape with its margin.
			col.Shape.Margin = ItemManager.PropDataArray[(int)type].Margin;
		}

		for (int i = 0; i < MaterialOverrides.Count; i++)
		{
			mesh.SetSurfaceOverrideMaterial(i, MaterialOverrides[i]);
		}

        // Handle Physics Material Override
        ItemManager.Physics physicsMaterialToApply = ItemManager.PropDataArray[(int)type].PhysicsMaterial;
        if (physicsMaterialToApply != ItemManager.Physics.Default)
        {
            if (physicsMaterialToApply == ItemManager.Physics.Bouncy)
            {
                PhysicsMaterialOverride = ResourceLoader.Load<PhysicsMaterial>("uid://64gjgeykexae");
            }
            else
            {
                PhysicsMaterialOverride = null;
            }
        }
        else
        {
            PhysicsMaterialOverride = null; // No specific physics material requested
        }
        mesh.Mesh = meshModel;
		// Mesh and collision are scaled together so the shape keeps matching the visible model.
		mesh.Scale = new Vector3(scale, scale, scale);
		col.Scale = new Vector3(scale, scale, scale);

		if (!Engine.IsEditorHint())
		{
			AudioAlert += GetNode<AudioManager>("/root/AudioManager").AudioAlertHeard;
		}
	}

	private void SetType(ItemManager.Types newtype)
	{
		type = newtype;
		if (Engine.IsEditorHint())
		{
			InitType();
		}
	}

	private void SetScale(float newscale)
	{
		scale = newscale;
		if (Engine.IsEditorHint())
		{
			InitType();
		}
	}

	
	public override void _Ready()
	{
		if (!Engine.IsEditorHint())
		{
			_audioStreamPlayer3D = new AudioStreamPlayer3D();

			// Contact monitoring must be on for GetCollidingBodies to return anything; one
			// reported contact is enough to detect a hit.
			MaxContactsReported = 1;
			ContactMonitor = true;

			AudioStream sound;
			if (ItemManager.Sounds.ContainsKey((int)type))
			{
				sound = ItemManager.Sounds[(int)type];
			}
			else
			{
				// The sound is picked by the type's material, then cached under the prop type
				// itself.
				sound = ResourceLoader.Load<AudioStream>(ItemManager.SoundPaths[(int)ItemManager.PropDataArray[(int)type].MaterialType]);
				ItemManager.Sounds[(int)type] = sound;
			}

			_audioStreamPlayer3D.Stream = sound;
			_audioStreamPlayer3D.VolumeDb = 5;
			_audioStreamPlayer3D.VolumeLinear *= AudioManager.SfxVolume;

			AddChild(_audioStreamPlayer3D);
		}
	}

	public override void _IntegrateForces(PhysicsDirectBodyState3D state)
	{
		if (!Engine.IsEditorHint())
		{
			// A nonzero held velocity overrides physics and stops spinning every step until
			// UpdateV is given zero.
			if (linear_vel != Vector3.Zero)
			{
				state.LinearVelocity = linear_vel * MaxSpeed;
				state.AngularVelocity = Vector3.Zero;
			}

			if (temp_vel != Vector3.Zero)
			{
				// A one-shot velocity applied after the held one, so it wins for this step, then
				// it is cleared.
				state.LinearVelocity = temp_vel;
				temp_vel = Vector3.Zero;
			}

			if (GetCollidingBodies().Count > 0)
			{
				if (!played)
				{
					_audioStreamPlayer3D.PitchScale = (float)GD.RandRange(0.8, 1.0);
					_audioStreamPlayer3D.Play();
					played = true;

					// Only heavy, fast hits alert listeners: mass 4 moving at 4 along X qualifies,
					// mass 2 never does; vertical speed is ignored.
					if (Mass >= 3 && (Mathf.Abs(state.LinearVelocity.X) > 3.5 || Mathf.Abs(state.LinearVelocity.Z) > 3.5))
					{
						EmitSignal(SignalName.AudioAlert, GlobalPosition);
					}
				}
			}
			else
			{
				played = false;
			}
		}
	}

	public bool IsBeingHeld()
	{
		// Held means a nonzero velocity was last given to UpdateV.
		return linear_vel != Vector3.Zero;
	}

	public void UpdateV(Vector3 lv)
	{
		linear_vel = lv;
	}

	public void UpdateV(Vector3 lv, float gf)
	{
		linear_vel = lv;
	}

	public void UpdateTV(Vector3 nv)
	{
		temp_vel = nv;
	}

	
	[Signal]
	public delegate void AudioAlertEventHandler(Vector3 where);
}
