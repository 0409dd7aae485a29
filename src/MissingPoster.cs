/*
 * With the CityRoom flag unset, a poster starts hidden and emitting particles. The first player
 * touch shows it, stops the particles and raises a count shared by every poster. On the sixth such
 * touch, a second sound plays and /root/City/Obj/MeshInstance3D is shown.
 */
using Godot;

/// <summary>
/// Poster
/// </summary>
public partial class MissingPoster : Node3D
{
	private Node3D poster;
	private GpuParticles3D Particles;
	static byte count = 0;
	private AudioManager Audio;

	public override void _Ready()
	{
		Audio = GetNode<AudioManager>("/root/AudioManager");
		poster = GetNode<Node3D>("MeshInstance3D");

		Particles = GetNode<GpuParticles3D>("GPUParticles3D");

		if (!Flags.array[(int)Flags.Saves.CityRoom])
			poster.Visible = false;
		else
			Particles.Emitting = false;
	}

	private void _on_body_entered(Node body)
	{
		if (body is player && !poster.Visible)
		{
			Audio.Play((int)AudioManager.City.GetLedgeSound);
			poster.Visible = true;
			Particles.Emitting = false;
			count += 1;

			if (count == 6 && !Flags.array[(int)Flags.Saves.CityRoom])
			{
				Audio.Play((int)AudioManager.City.SquareOnTheMap, 2f, 0f, 5f);
				GetNode<Node3D>("/root/City/Obj/MeshInstance3D").Visible = true;
			}
		}
	}
}
