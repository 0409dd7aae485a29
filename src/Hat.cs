/*
 * Shows one cosmetic hat on a mesh node by turning a byte id into a mesh and a fitted transform.
 * The byte is read as a Hats value, and the same number indexes hatpaths to find the mesh's
 * resource uid. SwapHat does the work and can record the id in GameManager.CosmeticIds[0], the
 * slot _Ready reads back to restore the stored hat at startup.
 */
using Godot;

[Tool]
public partial class Hat : MeshInstance3D
{
    /// <summary>
    /// When true, _Ready leaves the mesh alone, so only explicit SwapHat calls change what this
    /// node shows.
    /// </summary>
    [Export] private bool remote = false;
    /// <summary>
    /// The numeric value of each entry is the byte id SwapHat switches on, so the order here must
    /// match the order of hatpaths.
    /// </summary>
    public enum Hats
    {
        None,
        Construction,
        Christmas,
        Straw,
        Snapback,
        Headphones,
        Tophat,
        Graduation,
        Viking,
        Goggles,
        Funnyhat,
        Witchhat,
        Partyhat,
        Policehat
    }

    /// <summary>
    /// Indexed by Hats value, e.g. Straw is 3 and loads the fourth uid; entry 0 stays empty because
    /// None loads no resource. A new hat needs an enum entry, a uid at the matching index and a
    /// case in SwapHat.
    /// </summary>
    public static readonly string[] hatpaths = { "", "uid://d1w3xt4x0qoe0", "uid://2h7mqpvbh3vj",
    "uid://bwaogwfxoe7xb",
    "uid://m3juvb3171nc",
    "uid://ci5eep6dhd7hm",
    "uid://dmb5y8s15xdmu",
    "uid://dle8nb8g0023w",
    "uid://chjhl2khqyjvv",
    "uid://bsffklrqfucxb",
    "uid://drfq6k736rcof",
    "uid://kgmdwcpxkbx",
    "uid://c6s3smgdann7d",
    "uid://b314h3ed2hdvu" 
    };
    /// <summary>
    /// Tool scripts also run in the editor, so the editor check keeps the editor from applying or
    /// writing the stored hat id.
    /// </summary>
    public override void _Ready() {
        if (!remote && !Engine.IsEditorHint()) {
        SwapHat(GameManager.CosmeticIds[0]); }
    }

    /// <summary>
    /// Any id outside 0 to 13 matches no case, leaving mesh and transform unchanged, yet with forme
    /// true it is still stored in CosmeticIds[0].
    /// </summary>
    public void SwapHat(byte newhat, bool forme = true) {
        // With forme false only this node's mesh changes and the shared stored id is left as it
        // was.
        if(forme) { GameManager.CosmeticIds[0] = newhat; }
        switch (newhat) {
            // None swaps in an empty placeholder but keeps the previous hat's rotation, position
            // and scale.
            case (int)Hats.None: Mesh = new PlaceholderMesh(); break;
            case (int)Hats.Construction:
                // Reuse mode returns the cached mesh when the same hat is loaded again instead of
                // reading it anew.
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Construction],null,ResourceLoader.CacheMode.Reuse);
                // Every real hat sets rotation, position and scale together, so nothing from the
                // previous hat's fit carries over to the new one.
                RotationDegrees = new Vector3(-90.0f,0.0f,0.0f);
                Position = new Vector3(-0.002f,0.031f,0.017f);
                Scale = new Vector3(19.325f,19.325f,19.325f);
                break;
            case (int)Hats.Christmas:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Christmas],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(0.0f,0.0f,0.0f);
                Position = new Vector3(-0.002f,0.019f, 0.018f);
                Scale = new Vector3(19.325f,19.325f,19.325f);
                break;
            case (int)Hats.Straw:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Straw],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(-90.0f,0.0f,0.0f);
                Position = new Vector3(0.00f,0.036f, 0.02f);
                Scale = new Vector3(19.325f,19.325f,19.325f);
                break;
            case (int)Hats.Snapback:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Snapback],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(-90.0f,90.0f,0.0f);
                Position = new Vector3(0.00f, 0.031f, 0.022f);
                Scale = new Vector3(1f,1f,1f);
                break;
            case (int)Hats.Headphones:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Headphones],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(0.0f,90.0f,0.0f);
                Position = new Vector3(0.00f, -0.014f, 0.013f);
                Scale = new Vector3(0.6f,0.55f,0.6f);
                break;
            case (int)Hats.Tophat:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Tophat],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(-90.0f,0.0f,0.0f);
                Position = new Vector3(0.00f,0.048f, 0.011f);
                Scale = new Vector3(1f,1f,1f);
                break;
            case (int)Hats.Graduation:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Graduation],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(0.0f,0.0f,0.0f);
                Position = new Vector3(0.00f,0.044f, 0.015f);
                Scale = new Vector3(0.25f,0.25f,0.25f);
                break;
            case (int)Hats.Viking:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Viking],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(0.0f,90.0f,0.0f);
                Position = new Vector3(0.00f,0f, 0f);
                Scale = new Vector3(0.045f,0.045f,0.045f);
                break;
            case (int)Hats.Goggles:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Goggles],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(90.0f,0.0f,0.0f);
                Position = new Vector3(0.017f,-0.023f, 0.052f);
                Scale = new Vector3(0.006f,0.005f,0.005f);
                break;
            case (int)Hats.Funnyhat:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Funnyhat],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(1.3f,-180.0f,3.0f);
                Position = new Vector3(0.00f,0.024f, 0.013f);
                Scale = new Vector3(0.035f,0.035f,0.035f);
                break;
            case (int)Hats.Witchhat:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Witchhat],null,ResourceLoader.CacheMode.Reuse);
                RotationDegrees = new Vector3(-9.7f,2.3f,-1.1f);
                Position = new Vector3(-0.002f,0.052f, 0.006f);
                Scale = new Vector3(0.01f,0.01f,0.01f);
                break;
            case (int)Hats.Partyhat:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Partyhat],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(-20.0f,2.4f,-1.7f);
                Position = new Vector3(-0.002f,0.047f, -0.012f);
                // Multiplying the unit vector gives the uniform scale 0.295 on all three axes.
                Scale = new Vector3(1f, 1f, 1f)*0.295f;
                break;
            case (int)Hats.Policehat:
                Mesh = ResourceLoader.Load<ArrayMesh>(hatpaths[(int)Hats.Policehat],null,ResourceLoader.CacheMode.Reuse); 
                RotationDegrees = new Vector3(-1.2f,0.0f,0.0f);
                // Scale is set before Position here, which gives the same result because the two
                // properties are independent.
                Scale = new Vector3(1f,1f,1f)*5f;
                Position = new Vector3(0.00f,0.039f, 0.017f);
                break;
        }
    }
}
