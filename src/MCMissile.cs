using Godot;

public partial class MCMissile : missile
{
	public bool redteam;
	
	protected override void Explode()
	{
		var overlappingBodies = GetOverlappingBodies();
		foreach (Node3D body in overlappingBodies)
		{
			if (body is RigidBody3D)
			{
				// Get a direction away from the explosion blast...
				RigidBody3D b = (RigidBody3D)body;
				// Points from missile to body and grows with distance: a body 2 units away gets an
				// impulse of 20.
				var direction = -(Position - b.Position) * 10.0f; 
				b.ApplyCentralImpulse(direction);
			}
			
			// Hurt enemies of an opposing team...
			if (body is Soldier)
			{
				Soldier victim = (body as Soldier);
				
				// Hurt pink
				if (redteam && !victim.redteam)
				{
					victim.takeDamage(this, 1);
				}
				
				// Hurt red
				if (!redteam && victim.redteam)
				{
					victim.takeDamage(this, 1);
				}
			}
			
			// Players are hurt whatever the team.
			if (body is player) 
			{ 
				((player)body).takeDamage(this, 1);
			}
		}
		
		// Sound & Audio
		ExplodeSFX.Play();
		model.Visible = false;
		GetNode<GpuParticles3D>("Explode/GPUParticles3D").Emitting = true;
		
		timer = 4750;
		blewup = true;
	}
}
