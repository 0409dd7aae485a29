// Stand-in for Godot's C# API (GodotSharp): HttpClient and HttpRequest (no host can be had: they report that they can't connect). Own code, written from the game's callers.
namespace Godot
{
	public class HttpClient : RefCounted
	{
		public enum Status : long { Disconnected = 0, Resolving = 1, Connecting = 3, CantConnect = 4, Requesting = 6, Body = 7 }
		public enum Method : long { Get = 0, Post = 2 }

		private Status _status = Status.Disconnected;

		public Error ConnectToHost(string host, int port = -1)
		{
			_status = Status.CantConnect;
			return Error.Ok;
		}

		public Status GetStatus() => _status;
		public Error Poll() => _status == Status.CantConnect ? Error.CantConnect : Error.Unconfigured;
		public Error Request(Method method, string url, string[] headers, string body = "") => Error.Unconfigured;
		public bool HasResponse() => false;
		public byte[] ReadResponseBodyChunk() => System.Array.Empty<byte>();

		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class HttpRequest : Node
	{
		public enum Result : long { Success = 0, CantConnect = 2 }
		public delegate void RequestCompletedEventHandler(long result, long responseCode, string[] headers, byte[] body);

		public event RequestCompletedEventHandler RequestCompleted { add => Connect(SignalName.RequestCompleted, new Callable(value)); remove => Disconnect(SignalName.RequestCompleted, new Callable(value)); }

		private bool _pending;

		public Error RequestRaw(string url, string[] customHeaders = null, HttpClient.Method method = HttpClient.Method.Get, byte[] requestDataRaw = null)
		{
			if (!IsInsideTree()) return Error.Unconfigured;
			if (_pending) return Error.Busy;
			_pending = true;
			return Error.Ok;
		}

		// The answer comes on the next processed frame: the host can't be had.
		internal override void ProcessInternal(double delta, bool physics)
		{
			if (physics || !_pending) return;
			_pending = false;
			EmitSignal(SignalName.RequestCompleted, (long)Result.CantConnect, 0L, new Variant(System.Array.Empty<string>()), new Variant(System.Array.Empty<byte>()));
		}

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName RequestCompleted = "request_completed"; }
	}
}
