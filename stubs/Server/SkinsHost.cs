// Stands in for the game's skins host: stores each uploaded skin image under a new key and serves it back, over HTTP on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RelayStandIn
{
	/// <summary>POST /upload.php takes a multipart/form-data body with one image; GET /&lt;key&gt; returns it, 404 for an unknown key.</summary>
	public sealed class SkinsHost
	{
		public const int DefaultPort = 25596;

		private readonly HttpListener listener = new HttpListener();
		private readonly ConcurrentDictionary<string, byte[]> skins = new ConcurrentDictionary<string, byte[]>();

		/// <summary>Serves on its own thread from http://127.0.0.1:port/ (0 picks a free port, see Port).</summary>
		public SkinsHost(int port)
		{
			if (port == 0)
			{
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			Port = port;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port { get; }
		public void Stop() => listener.Close();

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); } catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
				Answer(c.Request, c.Response);
				c.Response.Close();
			}
		}

		private void Answer(HttpListenerRequest req, HttpListenerResponse res)
		{
			string path = req.Url.AbsolutePath.TrimStart('/');
			if (req.HttpMethod == "POST" && path == "upload.php")
			{
				var body = new MemoryStream();
				req.InputStream.CopyTo(body);
				byte[] image = Image(body.ToArray(), req.ContentType ?? "");
				if (image == null) { res.StatusCode = 400; return; }
				string key = Guid.NewGuid().ToString("N") + ".png";
				skins[key] = image;
				// The game takes the key from the header naming "param": the fourth '/' part of its third ':' part.
				res.AddHeader("Skin-param", "http://127.0.0.1/" + key);
				Console.WriteLine("Skin stored as " + key + ", " + image.Length + " bytes");
			}
			else if (req.HttpMethod == "GET" && skins.TryGetValue(path, out byte[] png))
			{
				res.ContentType = "image/png";
				res.OutputStream.Write(png);
			}
			else res.StatusCode = 404;
		}

		/// <summary>The file of a multipart body: after its part's headers, up to the closing boundary; null if there is none
		/// or a line of the part's headers is not a "Name: value" line, as a multipart reader refuses it.</summary>
		private static byte[] Image(byte[] body, string contentType)
		{
			int at = contentType.IndexOf("boundary=", StringComparison.Ordinal);
			if (at < 0) return null;
			var b = body.AsSpan();
			int start = b.IndexOf("\r\n\r\n"u8) + 4;
			int end = b.LastIndexOf(Encoding.ASCII.GetBytes("\r\n--" + contentType[(at + 9)..].Trim('"') + "--"));
			if (start < 4 || end < start) return null;
			var head = Encoding.ASCII.GetString(body, 0, start - 4).Split("\r\n").SkipWhile(l => !l.StartsWith("--")).Skip(1);
			return head.All(l => l.Contains(':')) ? b[start..end].ToArray() : null;
		}
	}
}
