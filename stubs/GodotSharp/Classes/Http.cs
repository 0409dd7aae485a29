// Stand-in for Godot's C# API (GodotSharp): HttpClient and HttpRequest, doing the requests for real through .NET's HTTP client. Own code, written from the game's callers.
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Godot
{
	public class HttpClient : RefCounted
	{
		public enum Status : long { Disconnected = 0, Resolving = 1, Connecting = 3, CantConnect = 4, Connected = 5, Requesting = 6, Body = 7, ConnectionError = 8 }
		public enum Method : long { Get = 0, Post = 2 }

		internal static readonly System.Net.Http.HttpClient Net = new System.Net.Http.HttpClient();

		private Status _status = Status.Disconnected;
		private string _host;
		private Task<HttpResponseMessage> _request;
		private byte[] _body;

		// The host may carry its scheme, as in Godot; the connection itself is made with the request.
		public Error ConnectToHost(string host, int port = -1)
		{
			// No socket is opened here: the status jumps straight to Connected with Error.Ok.
			// Godot instead passes through Resolving and Connecting and can fail at that stage.
			var uri = new System.UriBuilder(host.Contains("://") ? host : "http://" + host);
			if (port > 0) uri.Port = port;
			_host = uri.Uri.GetLeftPart(System.UriPartial.Authority);
			_status = Status.Connected;
			return Error.Ok;
		}

		public void Close() { _status = Status.Disconnected; _request = null; _body = null; }

		public Status GetStatus() => _status;

		public Error Poll()
		{
			if (_status != Status.Requesting || !_request.IsCompleted) return Error.Ok;
			if (!_request.IsCompletedSuccessfully) { _status = Status.ConnectionError; return Error.CantConnect; }
			_body = _request.Result.Content.ReadAsByteArrayAsync().Result;
			_status = _body.Length > 0 ? Status.Body : Status.Connected;
			return Error.Ok;
		}

		public Error Request(Method method, string url, string[] headers, string body = "")
		{
			if (_status != Status.Connected) return Error.Unconfigured;
			_request = Net.SendAsync(HttpRequest.Message(method, _host + url, headers, body.Length > 0 ? System.Text.Encoding.UTF8.GetBytes(body) : null));
			_body = null;
			_status = Status.Requesting;
			return Error.Ok;
		}

		public bool HasResponse() => _request != null && _request.IsCompletedSuccessfully && _status != Status.Requesting;

		// The whole body comes as one chunk.
		public byte[] ReadResponseBodyChunk()
		{
			byte[] chunk = _body ?? System.Array.Empty<byte>();
			_body = null;
			if (_status == Status.Body) _status = Status.Connected;
			return chunk;
		}

		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { }
	}

	public class HttpRequest : Node
	{
		public enum Result : long { Success = 0, CantConnect = 2 }
		public delegate void RequestCompletedEventHandler(long result, long responseCode, string[] headers, byte[] body);

		public event RequestCompletedEventHandler RequestCompleted { add => Connect(SignalName.RequestCompleted, new Callable(value)); remove => Disconnect(SignalName.RequestCompleted, new Callable(value)); }

		private Task<HttpResponseMessage> _request;

		public Error RequestRaw(string url, string[] customHeaders = null, HttpClient.Method method = HttpClient.Method.Get, byte[] requestDataRaw = null)
		{
			if (!IsInsideTree()) return Error.Unconfigured;
			if (_request != null) return Error.Busy;
			_request = HttpClient.Net.SendAsync(Message(method, url, customHeaders ?? System.Array.Empty<string>(), requestDataRaw));
			return Error.Ok;
		}

		// Custom headers are "Name: value" lines; those .NET keeps on the content (Content-Type, Content-Length) go there.
		internal static HttpRequestMessage Message(HttpClient.Method method, string url, string[] headers, byte[] body)
		{
			var m = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), url);
			if (body != null) m.Content = new ByteArrayContent(body);
			foreach (string h in headers)
			{
				int colon = h.IndexOf(':');
				string name = h[..colon].Trim(), value = h[(colon + 1)..].Trim();
				if (!m.Headers.TryAddWithoutValidation(name, value)) m.Content?.Headers.TryAddWithoutValidation(name, value);
			}
			return m;
		}

		// The answer comes on the first processed frame after it arrived.
		internal override void ProcessInternal(double delta, bool physics)
		{
			if (physics || _request == null || !_request.IsCompleted) return;
			var request = _request;
			_request = null;
			if (!request.IsCompletedSuccessfully)
			{
				// Every failed .NET send, whether DNS, refused connection or timeout, is reported
				// as CantConnect with code 0. Godot has separate results such as CantResolve and
				// Timeout.
				EmitSignal(SignalName.RequestCompleted, (long)Result.CantConnect, 0L, new Variant(System.Array.Empty<string>()), new Variant(System.Array.Empty<byte>()));
				return;
			}
			HttpResponseMessage r = request.Result;
			string[] headers = r.Headers.Concat(r.Content.Headers).Select(h => h.Key + ": " + string.Join(", ", h.Value)).ToArray();
			byte[] body = r.Content.ReadAsByteArrayAsync().Result;
			EmitSignal(SignalName.RequestCompleted, (long)Result.Success, (long)r.StatusCode, new Variant(headers), new Variant(body));
		}

		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName RequestCompleted = "request_completed"; }
	}
}
