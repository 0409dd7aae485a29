/*
 * Gives a physics body a look that matches its emotion when it enters the scene, and nudges it
 * with a fresh random force every physics frame. When a node in the Player group touches it, it
 * plays that emotion's sound, raises that emotion by 25 through EmotionManager and removes itself.
 * The emotion field is read in _Ready, so it must be set before the node joins the tree. The
 * collision handler relies on _Ready having already fetched the audio node.
 */
using Godot;

public partial class moodObject : RigidBody3D
{
    /// <summary>
    /// Limits each horizontal force component to between -0.05 and 0.05 on every physics frame.
    /// </summary>
    const float wanderForce = 0.05f;
    public EmotionManager.Emotion emotion;
    private MeshInstance3D model;
    AudioManager Audio;

    public override void _Ready()
    {
        // Fetched by absolute path under the scene root, so an AudioManager node must already
        // exist there when this object enters the tree.
        Audio = GetNode<AudioManager>("/root/AudioManager");
        // Starts each object at a random orientation on all three axes.
        Rotation = new Vector3((float)GD.RandRange(0, 360), (float)GD.RandRange(0, 360), (float)GD.RandRange(0, 360));
        model = GetNode<MeshInstance3D>("MeshInstance3D");
        // Anger and None use the same box mesh, and only Anger adds a material override; any
        // emotion not listed also gets the box through default.
        switch (emotion)
        {
            case EmotionManager.Emotion.Love:
                model.Mesh = ResourceLoader.Load<ArrayMesh>("uid://cga5ah7vcjnel", cacheMode: ResourceLoader.CacheMode.Reuse);
                model.Scale = new(0.3f, 0.3f, 0.3f);
                break;
            case EmotionManager.Emotion.Stress:
                // With integer bounds both ends are included, so this is an even choice between
                // two stress models, each with its own scale.
                switch (GD.RandRange(0, 1))
                {
                    case 0:
                        model.Mesh = ResourceLoader.Load<ArrayMesh>("uid://dww4bsgvt76an", cacheMode: ResourceLoader.CacheMode.Reuse);
                        model.Scale = new(3.5f, 3.5f, 3.5f);
                        break;
                    case 1:
                        model.Mesh = ResourceLoader.Load<BoxMesh>("uid://b1wxio4dfq4cd", cacheMode: ResourceLoader.CacheMode.Reuse);
                        model.Scale = new(1f, 1f, 1f);
                        break;
                }
                break;
            case EmotionManager.Emotion.Happy:
                model.Mesh = ResourceLoader.Load<ArrayMesh>("uid://cdn5aixo3idrq", cacheMode: ResourceLoader.CacheMode.Reuse);
                model.Scale = new(0.2f, 0.2f, 0.2f);
                break;
            case EmotionManager.Emotion.Zeal:
                switch (GD.RandRange(0, 1))
                {
                    case 0:
                        model.Mesh = ResourceLoader.Load<ArrayMesh>("uid://dh223henj62cq", cacheMode: ResourceLoader.CacheMode.Reuse);
                        model.Scale = new(0.186f, 0.144f, 0.182f);
                        break;
                    case 1:
                        model.Mesh = ResourceLoader.Load<ArrayMesh>("uid://cwj0dt3iefy8p", cacheMode: ResourceLoader.CacheMode.Reuse);
                        model.Scale = new(0.2f, 0.2f, 0.2f);
                        break;
                }
                break;
            case EmotionManager.Emotion.Anger:
                model.Mesh = ResourceLoader.Load<BoxMesh>("uid://c8qn0xqvdqdhc", cacheMode: ResourceLoader.CacheMode.Reuse);
                model.MaterialOverride = ResourceLoader.Load<StandardMaterial3D>("uid://cx8s7i2cytc3h", cacheMode: ResourceLoader.CacheMode.Reuse);
                model.Scale = new(1, 1, 1);
                break;
            case EmotionManager.Emotion.None:
            default:
                model.Mesh = ResourceLoader.Load<BoxMesh>("uid://c8qn0xqvdqdhc", cacheMode: ResourceLoader.CacheMode.Reuse);
                model.Scale = new(1, 1, 1);
                break;
        }
    }

    private void _on_body_entered(Node3D body)
    {
        // Bodies outside the Player group are ignored, so hitting anything else leaves the object
        // in place.
        if (body.IsInGroup("Player"))
        {
            switch (emotion)
            {
                case EmotionManager.Emotion.Happy:
                    Audio.Play((int)AudioManager.Ids.HappyYay, 1.1f, 0.0f, 0.5f);
                    break;
                case EmotionManager.Emotion.Stress:
                    Audio.Play((int)AudioManager.Ids.StressAck, 1f, 1f, 1f);
                    break;
                case EmotionManager.Emotion.Anger:
                    Audio.Play((int)AudioManager.Ids.AngerGR, 1f, 0f, 1f);
                    break;
                case EmotionManager.Emotion.Zeal:
                    Audio.Play((int)AudioManager.Ids.ZealAh, 1f, 1f, 0f);
                    break;
                case EmotionManager.Emotion.Love:
                    Audio.Play((int)AudioManager.Ids.ILoveYou, 1f, 0f, 1f);
                    break;
                case EmotionManager.Emotion.None:
                    Audio.Play((int)AudioManager.Ids.Splosh, 1f, 0f, 0.5f);
                    break;
            }
            // Every emotion, None included, is raised by 25 after its sound starts; QueueFree then
            // deletes the node at the end of the frame.
            EmotionManager.increaseEmotion(emotion, 25);
            QueueFree();
        }
    }
    public override void _PhysicsProcess(double delta)
    {
        // Y stays zero so the drift is horizontal; for example, a roll of (0.05, 0, -0.02) gives
        // that force and a torque of (0.01, 0, -0.004).
        Vector3 wanderImpulse = new Vector3((float)GD.RandRange(-wanderForce, wanderForce), 0, (float)GD.RandRange(-wanderForce, wanderForce));
        // ConstantForce persists between frames, so assigning it rather than adding to it replaces
        // the previous push instead of letting it build up.
        ConstantForce = wanderImpulse;
        ConstantTorque = wanderImpulse / 5;

    }
}
