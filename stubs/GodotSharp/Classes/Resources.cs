// Stand-in for Godot's C# API (GodotSharp): meshes, materials, shaders, textures, images and the environment (blank resources that keep what is set on them). Own code, written from the game's callers.
using System.Collections.Generic;
using Godot.Collections;

namespace Godot
{
	public class Mesh : Resource
	{
		public enum PrimitiveType : long { Lines = 1 }

		internal readonly List<(Array Arrays, Material Material)> Surfaces = new();

		public int GetSurfaceCount() => Surfaces.Count;
		public Array SurfaceGetArrays(int surfIdx) => surfIdx >= 0 && surfIdx < Surfaces.Count ? Surfaces[surfIdx].Arrays : new Array();
		public Material SurfaceGetMaterial(int surfIdx) => surfIdx >= 0 && surfIdx < Surfaces.Count ? Surfaces[surfIdx].Material : null;

		public void SurfaceSetMaterial(int surfIdx, Material material)
		{
			if (surfIdx >= 0 && surfIdx < Surfaces.Count) Surfaces[surfIdx] = (Surfaces[surfIdx].Arrays, material);
		}

		/// <summary>
		/// Both shapes are blank whatever the surfaces hold; Godot builds them from the mesh's
		/// faces.
		/// </summary>
		public ConcavePolygonShape3D CreateTrimeshShape() => new ConcavePolygonShape3D();
		public ConvexPolygonShape3D CreateConvexShape(bool clean = true, bool simplify = false) => new ConvexPolygonShape3D();

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class ArrayMesh : Mesh
	{
		/// <summary>
		/// The primitive type is ignored and the arrays are not checked; a null becomes an empty
		/// array, and the new surface has no material.
		/// </summary>
		public void AddSurfaceFromArrays(PrimitiveType primitive, Array arrays) =>
			Surfaces.Add((arrays ?? new Array(), null));

		public new class MethodName : Mesh.MethodName { }
		public new class PropertyName : Mesh.PropertyName { }
		public new class SignalName : Mesh.SignalName { }
	}

	public class ImmediateMesh : Mesh
	{
		private Material _material;
		private List<Vector3> _vertices;

		public void SurfaceBegin(PrimitiveType primitive, Material material = null) { _material = material; _vertices = new List<Vector3>(); }
		public void SurfaceAddVertex(Vector3 vertex) => _vertices?.Add(vertex);

		public void SurfaceEnd()
		{
			var arrays = new Array();
			arrays.Add(new Variant(_vertices?.ToArray() ?? System.Array.Empty<Vector3>()));
			Surfaces.Add((arrays, _material));
			_vertices = null;
		}

		public new class MethodName : Mesh.MethodName { }
		public new class PropertyName : Mesh.PropertyName { }
		public new class SignalName : Mesh.SignalName { }
	}

	public class PlaceholderMesh : Mesh
	{
		public new class MethodName : Mesh.MethodName { }
		public new class PropertyName : Mesh.PropertyName { }
		public new class SignalName : Mesh.SignalName { }
	}

	public class PrimitiveMesh : Mesh
	{
		public PrimitiveMesh() => Surfaces.Add((new Array(), null));
		public Material Material { get => Surfaces[0].Material; set => SurfaceSetMaterial(0, value); }

		public new class MethodName : Mesh.MethodName { }
		public new class PropertyName : Mesh.PropertyName { }
		public new class SignalName : Mesh.SignalName { }
	}

	public class BoxMesh : PrimitiveMesh
	{
		public new class MethodName : PrimitiveMesh.MethodName { }
		public new class PropertyName : PrimitiveMesh.PropertyName { }
		public new class SignalName : PrimitiveMesh.SignalName { }
	}

	public class SphereMesh : PrimitiveMesh
	{
		public float Radius { get; set; } = 0.5f;

		public new class MethodName : PrimitiveMesh.MethodName { }
		public new class PropertyName : PrimitiveMesh.PropertyName { }
		public new class SignalName : PrimitiveMesh.SignalName { }
	}

	public class PlaneMesh : PrimitiveMesh
	{
		public new class MethodName : PrimitiveMesh.MethodName { }
		public new class PropertyName : PrimitiveMesh.PropertyName { }
		public new class SignalName : PrimitiveMesh.SignalName { }
	}

	public class QuadMesh : PlaneMesh
	{
		public new class MethodName : PlaneMesh.MethodName { }
		public new class PropertyName : PlaneMesh.PropertyName { }
		public new class SignalName : PlaneMesh.SignalName { }
	}

	public class MultiMesh : Resource
	{
		public enum TransformFormatEnum : long { Transform3D = 1 }
		private int _count;
		private Transform3D[] _transforms = System.Array.Empty<Transform3D>();
		private Color[] _colors = System.Array.Empty<Color>();

		public Mesh Mesh { get; set; }
		public TransformFormatEnum TransformFormat { get; set; }
		public bool UseColors { get; set; }
		public int VisibleInstanceCount { get; set; } = -1;

		public int InstanceCount
		{
			get => _count;
			set { _count = value; System.Array.Resize(ref _transforms, value); System.Array.Resize(ref _colors, value); }
		}

		public void SetInstanceTransform(int instance, Transform3D transform) => _transforms[instance] = transform;
		public Transform3D GetInstanceTransform(int instance) => _transforms[instance];
		public void SetInstanceColor(int instance, Color color) => _colors[instance] = color;

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class MeshDataTool : RefCounted
	{
		private Vector3[] _vertices = System.Array.Empty<Vector3>();
		private Color[] _colors = System.Array.Empty<Color>();

		public Error CreateFromSurface(ArrayMesh mesh, int surface)
		{
			if (mesh == null || surface < 0 || surface >= mesh.GetSurfaceCount()) return Error.InvalidParameter;
			Array arrays = mesh.SurfaceGetArrays(surface);
			// Only the vertex array (index 0) and the color array (index 3) are kept. Godot's
			// CreateFromSurface fails on surfaces that are not triangles; this stub accepts any.
			_vertices = arrays.Count > 0 && arrays[0].Obj is Vector3[] v ? v : System.Array.Empty<Vector3>();
			_colors = arrays.Count > 3 && arrays[3].Obj is Color[] c ? c : System.Array.Empty<Color>();
			return Error.Ok;
		}

		public int GetVertexCount() => _vertices.Length;
		public Vector3 GetVertex(int idx) => idx >= 0 && idx < _vertices.Length ? _vertices[idx] : default;
		public Color GetVertexColor(int idx) => idx >= 0 && idx < _colors.Length ? _colors[idx] : default;

		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class Material : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class BaseMaterial3D : Material
	{
		public enum CullModeEnum : long { Disabled = 2 }
		public enum ShadingModeEnum : long { Unshaded = 0 }
		public enum TextureFilterEnum : long { Nearest = 0, NearestWithMipmaps = 2 }
		public enum TransparencyEnum : long { Alpha = 1, AlphaHash = 3 }

		public CullModeEnum CullMode { get; set; }
		public ShadingModeEnum ShadingMode { get; set; } = (ShadingModeEnum)1;
		public TextureFilterEnum TextureFilter { get; set; } = (TextureFilterEnum)3;
		public TransparencyEnum Transparency { get; set; }
		public Color AlbedoColor { get; set; } = new Color(1, 1, 1, 1);
		public Texture2D AlbedoTexture { get; set; }
		public Texture2D NormalTexture { get; set; }
		public bool VertexColorUseAsAlbedo { get; set; }

		public new class MethodName : Material.MethodName { }
		public new class PropertyName : Material.PropertyName { }
		public new class SignalName : Material.SignalName { }
	}

	public class StandardMaterial3D : BaseMaterial3D
	{
		public new class MethodName : BaseMaterial3D.MethodName { }
		public new class PropertyName : BaseMaterial3D.PropertyName { }
		public new class SignalName : BaseMaterial3D.SignalName { }
	}

	public class OrmMaterial3D : BaseMaterial3D
	{
		public new class MethodName : BaseMaterial3D.MethodName { }
		public new class PropertyName : BaseMaterial3D.PropertyName { }
		public new class SignalName : BaseMaterial3D.SignalName { }
	}

	public class Shader : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class ShaderMaterial : Material
	{
		private readonly System.Collections.Generic.Dictionary<string, Variant> _params = new();
		public Shader Shader { get; set; }
		public void SetShaderParameter(StringName param, Variant value) => _params[param] = value;

		public new class MethodName : Material.MethodName { }
		public new class PropertyName : Material.PropertyName { }
		public new class SignalName : Material.SignalName { }
	}

	public class Texture : Resource
	{
		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// A blank image in this stub; Godot returns the texture's pixels. ImageTexture overrides
		/// it to give back what SetImage stored.
		/// </summary>
		public virtual Image GetImage() => new Image();

		public new class MethodName : Texture.MethodName { }
		public new class PropertyName : Texture.PropertyName { }
		public new class SignalName : Texture.SignalName { }
	}

	public class CompressedTexture2D : Texture2D
	{
		public new class MethodName : Texture2D.MethodName { }
		public new class PropertyName : Texture2D.PropertyName { }
		public new class SignalName : Texture2D.SignalName { }
	}

	public class AtlasTexture : Texture2D
	{
		public Rect2 Region { get; set; }

		public new class MethodName : Texture2D.MethodName { }
		public new class PropertyName : Texture2D.PropertyName { }
		public new class SignalName : Texture2D.SignalName { }
	}

	public class AnimatedTexture : Texture2D
	{
		public new class MethodName : Texture2D.MethodName { }
		public new class PropertyName : Texture2D.PropertyName { }
		public new class SignalName : Texture2D.SignalName { }
	}

	public class ViewportTexture : Texture2D
	{
		public new class MethodName : Texture2D.MethodName { }
		public new class PropertyName : Texture2D.PropertyName { }
		public new class SignalName : Texture2D.SignalName { }
	}

	public class ImageTexture : Texture2D
	{
		private Image _image;

		public static ImageTexture CreateFromImage(Image image) { var t = new ImageTexture(); t.SetImage(image); return t; }
		public void SetImage(Image image) => _image = image;
		public override Image GetImage() => _image ?? base.GetImage();

		public new class MethodName : Texture2D.MethodName { }
		public new class PropertyName : Texture2D.PropertyName { }
		public new class SignalName : Texture2D.SignalName { }
	}

	public class Image : Resource
	{
		private byte[] _data = System.Array.Empty<byte>();

		public Error Load(string path)
		{
			using FileAccess f = FileAccess.Open(path, FileAccess.ModeFlags.Read);
			if (f == null) return Error.FileNotFound;
			// The file's bytes are kept as they are, not decoded, so any readable file loads with
			// Ok where Godot would reject an unknown format.
			_data = f.GetBuffer((long)f.GetLength());
			return Error.Ok;
		}

		public Error LoadPngFromBuffer(byte[] buffer)
		{
			byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			// Only the leading bytes are compared with the table; the pixel data is not decoded,
			// and the caller's array is kept, not copied.
			if (buffer == null || buffer.Length < png.Length || !System.MemoryExtensions.SequenceEqual<byte>(System.MemoryExtensions.AsSpan(buffer, 0, png.Length), png)) return Error.InvalidData;
			_data = buffer;
			return Error.Ok;
		}

		/// <summary>
		/// Returns the stored bytes unchanged, not re-encoded, so after Load it gives the raw file
		/// bytes whatever format they held; Godot encodes the pixels.
		/// </summary>
		public byte[] SavePngToBuffer() => _data;

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}

	public class Environment : Resource
	{
		public Vector3 SkyRotation { get; set; }

		public new class MethodName : Resource.MethodName { }
		public new class PropertyName : Resource.PropertyName { }
		public new class SignalName : Resource.SignalName { }
	}
}
