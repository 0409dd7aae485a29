// Stand-in for Godot's C# API (GodotSharp): SubViewport and the rendering, text and XR servers (nothing is rendered; no XR interface exists). Own code, written from the game's callers.
namespace Godot
{
	public class SubViewport : Viewport
	{
		public Vector2I Size { get; set; } = new Vector2I(512, 512);

		public new class MethodName : Viewport.MethodName { }
		public new class PropertyName : Viewport.PropertyName { }
		public new class SignalName : Viewport.SignalName { }
	}

	public class RenderingServerInstance : GodotObject
	{
		public new class MethodName : GodotObject.MethodName { }
		public new class PropertyName : GodotObject.PropertyName { }
		public new class SignalName : GodotObject.SignalName { public static readonly StringName FramePostDraw = "frame_post_draw"; }
	}

	public static class RenderingServer
	{
		// Emits "frame_post_draw" when the tree says a frame was drawn.
		public static RenderingServerInstance Singleton { get; } = new RenderingServerInstance();
		public static GodotObject GetRenderingDevice() => null;
	}

	public class TextServer : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class XRInterface : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public static class XRServer
	{
		public static XRInterface FindInterface(string name) => null;
	}
}
