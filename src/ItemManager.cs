/*
 * Holds static item definitions shared by every caller: per-type prop data, one sound path per
 * material, and lookups for how an item is posed when held or shown as an icon. Types and
 * PropDataArray line up by position, and MaterialType and SoundPaths do too, so an enum value's
 * integer matches the entry at the same index in each. The int-keyed caches and the Inventory list
 * are static, so their contents outlive any single scene.
 */
using Godot;
using System.Collections.Generic;

public class ItemManager
{
    /// <summary>
    /// These three caches start empty and, being static, keep whatever is stored in them for the
    /// life of the process, across scene changes.
    /// </summary>
    public static Dictionary<int,Shape3D> CollisionShapes = new Dictionary<int,Shape3D>();
    public static Dictionary<int,Mesh> Meshes = new Dictionary<int,Mesh>();
    public static Dictionary<int,AudioStream> Sounds = new Dictionary<int,AudioStream>();
    /// <summary>
    /// A single static list of Prop, shared by all users of this class; it starts empty.
    /// </summary>
    public static List<Prop> Inventory = new List<Prop>();
    
    /// <summary>
    /// Member order matters: each ordinal, Plastic 0 through Metal 4, matches the path at the same
    /// position in SoundPaths.
    /// </summary>
    public enum MaterialType 
    {
        Plastic,
        Paper,
        Wood,
        Stone, 
        Metal,
    }
    public enum Physics
    {
        Default,
        Bouncy
    }
    /// <summary>
    /// Five paths, one per MaterialType in declaration order, so (int)MaterialType.Stone, which is
    /// 3, lines up with stone.ogg.
    /// </summary>
    public static readonly string[] SoundPaths = { "res://Assets/Audio/SFX/plastic.ogg", "res://Assets/Audio/SFX/paper.ogg", "res://Assets/Audio/SFX/wood.ogg", "res://Assets/Audio/SFX/stone.ogg", "res://Assets/Audio/SFX/metal.ogg" };
    public struct PropData 
    {
        /// <summary>
        /// Only the model path and weight are required; omitted arguments give plastic, margin
        /// 0.04, default physics, and CanDrop and CanBePicked both true. Every entry below leaves
        /// CanDrop and CanBePicked at true, and only one passes a margin and physics.
        /// </summary>
        public PropData(string modelpath, float weight, MaterialType materialType = MaterialType.Plastic, float margin= 0.04f, Physics physicsmaterial=Physics.Default,bool canDrop = true, bool canBePicked = true) 
        {
            ModelPath = modelpath;
            Weight = weight;
            MaterialType = materialType;
            Margin = margin;
            PhysicsMaterial = physicsmaterial;
            CanDrop = canDrop;
            CanBePicked = canBePicked;
        }
        public string ModelPath { get; }
        public float Weight { get; }
        public MaterialType MaterialType { get; }

        public float Margin { get; }
        public Physics PhysicsMaterial;    

        public bool CanDrop { get; }
        public bool CanBePicked { get; }
    }
    public static readonly PropData[] PropDataArray = new PropData[] {
        new PropData("",0f),
        new PropData("uid://bpxr6qjfx0lry", 50, MaterialType.Plastic),
        new PropData("uid://cyqesnr1hbol0", 1, MaterialType.Plastic),
        new PropData("uid://b2rllxes1bqx", 3, MaterialType.Plastic),
        new PropData("uid://b1pxllgg5cqqv", 5, MaterialType.Plastic),
        new PropData("res://Assets/Test/factory.obj", 10, MaterialType.Metal),
        new PropData("res://Assets/Models/objects/recyclecan/trashcan.obj", 4, MaterialType.Plastic),
        new PropData("uid://c5o2xecstnbss", 1, MaterialType.Plastic),
        new PropData("uid://de1h72i0xre7d", 1, MaterialType.Plastic),
        new PropData("uid://2ocn3tjdinug", 1, MaterialType.Metal),
        new PropData("uid://dwnkfpn2psilp", 1, MaterialType.Plastic),
        new PropData("uid://cah7o0m3g0v5e", 1, MaterialType.Plastic),
        new PropData("uid://bnk3ensb6tjgr", 1, MaterialType.Plastic),
        new PropData("uid://dnaxu70i5ljs0", 1, MaterialType.Plastic),
        new PropData("uid://1a46ge3xq13", 1, MaterialType.Metal),
        new PropData("uid://b4u2l8t7f5m18", 2, MaterialType.Wood),
        new PropData("uid://b8rrqvv3f7low",1,MaterialType.Plastic),
        new PropData("res://Assets/Resources/pickaxe.tres", 4 , MaterialType.Stone),
        new PropData("res://Assets/Models/Equip/moneybag.obj",1,MaterialType.Paper),
        new PropData("uid://d0g8mab5628rj",2,MaterialType.Plastic),
        new PropData("uid://dcffgkllnm7nd",5,MaterialType.Wood),
        new PropData("uid://di15rifwn556i",1,MaterialType.Plastic),
        new PropData("uid://bjvjhxxm1nltq",1,MaterialType.Plastic),
        new PropData("uid://bauhly6kfw4ww",1,MaterialType.Wood),
        new PropData("uid://dqyo3pt4tr75u",10,MaterialType.Plastic),
        new PropData("uid://ctpt4kfartrjx",5,MaterialType.Metal), 
        new PropData("uid://divvk2thc31n8",1,MaterialType.Metal),
        new PropData("uid://dakrmcylckyio",3,MaterialType.Stone),
        new PropData("uid://dgcnxdtvxmkfa", 3, MaterialType.Metal),
        new PropData("uid://2yl718n37jf7",1,MaterialType.Metal),
        new PropData("uid://c652limdcvnmu",0.25f,MaterialType.Stone, 0.04f, Physics.Bouncy),
        new PropData("uid://c6s3smgdann7d",0.1f,MaterialType.Paper),
        new PropData("uid://c2oe68sdd2eat",0.1f,MaterialType.Paper),
        new PropData("uid://dlal32383y2ib",1f,MaterialType.Metal),
        new PropData("uid://dlal32383y2ib",1f,MaterialType.Metal),
        new PropData("uid://gx6e5txhf3pq",1,MaterialType.Wood),
        new PropData("uid://dscon4sgrxmt5",1,MaterialType.Plastic),
        new PropData("uid://ca4o05rffr3fb",1,MaterialType.Wood),
        new PropData("uid://lay3h5b67gy6",1,MaterialType.Wood),
        new PropData("uid://ctmipk7m6ecg1",1,MaterialType.Wood),
        new PropData("uid://brqr6kke8ooc2",1,MaterialType.Stone),
        new PropData("uid://b7ihkxh23127m",1,MaterialType.Stone),
        new PropData("uid://c406kpo40ia70",1,MaterialType.Stone),
    };
    /// <summary>
    /// No member has an explicit value, so inserting one mid-list shifts every later value and its
    /// pairing with PropDataArray.
    /// </summary>
    public enum Types 
    {
        None,
        CatWand,
        Chess,
        Stool,
        Rocket,
        Factory,
        RecycleBin,
        Phone,
        Crossbow,
        Sword,
        Cubewand,
        Marker,
        Flightwand,
        Heartwand,
        CoasterWand,
        WoodBox,
        SPKnr,
        Pickaxe,
        Moneybag,
        Ginga,
        Bed,
        Spring,
        Flower,
        Cross,
        CatCube,
        Monitor,
        ExplosiveShell,
        CardboardBox,
        Cart,
        Lightbulb,
        Basketball,
        Partyhat,
        Plate,
        Flashlight,
        Battery,
        Chair,
        Poolchair,
        Woodstool,
        Coathanger,
        Rifle,
        Mug1,
        Mug2,
        Mug3,
    }
    /// <summary>
    /// Only Phone has its own held rotation; every other type, None included, gets (31.248, -0.120,
    /// 179.938).
    /// </summary>
    public static Vector3 GetHeldRotation(Types itemType)
    {
        return itemType switch
        {
            Types.Phone => new Vector3(-77.38f, 0.554f, -0.585f),
            _ => new Vector3(31.248f, -0.120f, 179.938f)
        };
    }
    /// <summary>
    /// Phone and Cross have their own held offsets; every other type shares the default, which
    /// differs from Cross only in x and y.
    /// </summary>
    public static Vector3 GetHeldPosition(Types itemType)
    {
        
        return itemType switch
        {
            Types.Phone => new Vector3(0.169f, -0.065f, -0.200f),
            Types.Cross => new Vector3(0.095f, -0.091f, -0.206f),
            _ => new Vector3(0.056f, -0.237f, -0.206f)
        };
    }
    /// <summary>
    /// The same rotation is returned whatever type is passed.
    /// </summary>
    public static Vector3 GetIconRotation(Types itemType)
    {
        
        return new Vector3(16.594f, 10.878f, 33.937f);
    }
    /// <summary>
    /// Every type gets the zero vector.
    /// </summary>
    public static Vector3 GetIconPosition(Types itemType)
    {
        return new Vector3(0f,0f,0f);
    }
    /// <summary>
    /// Phone and SPKnr give 0.35, Heartwand 0.15, Cross 0.075, and every other type, None included,
    /// 0.25. The starting value 1 is never returned, since the default branch covers every
    /// remaining case; Types.Chess, for example, falls through to 0.25.
    /// </summary>
    public static float GetIconScale(Types itemType)
    {
        var scale = 1f;

        switch (itemType)
        {
            case Types.Phone:
            case Types.SPKnr:
                scale = 0.35f;
                break;
            case Types.Heartwand:
                scale = 0.15f;
                break;
            case Types.Cross:
                scale = 0.075f;
                break;
            case Types.None:
            default:
                scale = 0.25f;
                break;
        }
        return scale;
    }
}
