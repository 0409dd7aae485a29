// Stands in for the RiptideNetworking library: the client side, real UDP, events and handlers run inside Update().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Riptide
{
	public class Client
	{
		private enum State { NotConnected, Connecting, Connected }
		private static readonly TimeSpan AttemptInterval = TimeSpan.FromSeconds(1);

		private State state;
		private UdpClient sock;
		private Connection conn;
		private byte[] connectPacket;
		private int attempts, maxAttempts;
		private DateTime lastAttempt;
		private Dictionary<ushort, Action<Message>> handlers;
		private byte handlerGroup;

		public ushort Id { get; private set; }
		public bool IsConnected => state == State.Connected;
		public bool IsConnecting => state == State.Connecting;
		public bool IsPending => false; // the stand-in server answers a connect at once, so no attempt waits on its approval
		public bool IsNotConnected => state == State.NotConnected;

		public event EventHandler Connected;
		public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
		public event EventHandler<DisconnectedEventArgs> Disconnected;

		/// <summary>Starts connecting to "host:port"; false if the address can't be read. The outcome is raised from Update().</summary>
		public bool Connect(string hostAddress, int maxConnectionAttempts = 5, byte messageHandlerGroupId = 0, Message message = null)
		{
			// Any current connection is closed here with no Disconnect packet and no Disconnected
			// event. Riptide's Connect calls Disconnect first, which sends that packet and raises
			// the event.
			Close();
			int colon = hostAddress.LastIndexOf(':');
			if (colon < 0 || !ushort.TryParse(hostAddress.Substring(colon + 1), out ushort port)) return false;
			string host = hostAddress.Substring(0, colon);
			if (!IPAddress.TryParse(host, out IPAddress ip))
			{
				try { ip = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork); } catch (SocketException) { }
				if (ip == null) return false;
			}
			if (handlers == null || handlerGroup != messageHandlerGroupId) handlers = FindHandlers(handlerGroup = messageHandlerGroupId);
			sock = new UdpClient(0, ip.AddressFamily);
			conn = new Connection(sock, new IPEndPoint(ip, port));
			connectPacket = Connection.Packet(Kind.Connect, Array.Empty<byte>(), message?.Body ?? Array.Empty<byte>());
			maxAttempts = maxConnectionAttempts;
			attempts = 0;
			state = State.Connecting;
			SendConnect();
			return true;
		}

		/// <summary>
		/// Returns nothing, whereas Riptide's Send returns a ushort.
		/// </summary>
		public void Send(Message message)
		{
			if (state == State.Connected) conn.Send(message);
		}

		public void Disconnect()
		{
			if (state == State.NotConnected) return;
			if (state == State.Connected) conn.Raw(new[] { (byte)Kind.Disconnect, (byte)DisconnectReason.Disconnected });
			Close();
			Disconnected?.Invoke(this, new DisconnectedEventArgs(DisconnectReason.Disconnected));
		}

		/// <summary>Drains the received datagrams and raises every event and handler on the calling thread.</summary>
		public void Update()
		{
			UdpClient s = sock;
			while (s != null && s == sock && Available(s) > 0)
			{
				byte[] d;
				IPEndPoint from = null;
				try { d = s.Receive(ref from); } catch (SocketException) { continue; }
				if (d.Length > 0 && from.Equals(conn.End)) Handle(d);
			}
			if (sock == null) return;
			if (state == State.Connecting && DateTime.UtcNow - lastAttempt > AttemptInterval)
			{
				if (attempts >= maxAttempts) Fail(RejectReason.NoConnection, null);
				else SendConnect();
			}
			else if (state == State.Connected && !conn.Tick()) LostConnection(DisconnectReason.TimedOut);
		}

		private static int Available(UdpClient s)
		{
			try { return s.Available; } catch (ObjectDisposedException) { return 0; }
		}

		private void Handle(byte[] d)
		{
			switch ((Kind)d[0])
			{
				case Kind.Accept when state == State.Connecting && d.Length >= 3:
					Id = BitConverter.ToUInt16(d, 1);
					conn.LastHeard = DateTime.UtcNow;
					state = State.Connected;
					Connected?.Invoke(this, EventArgs.Empty);
					break;
				case Kind.Reject when state == State.Connecting:
					Fail(RejectReason.Rejected, Message.FromBytes(0, d, 1));
					break;
				case Kind.Disconnect when state == State.Connected:
					LostConnection(d.Length > 1 ? (DisconnectReason)d[1] : DisconnectReason.Disconnected);
					break;
				default:
					if (state != State.Connected) break;
					Message m = conn.Receive(d);
					if (m == null) break;
					if (m.Id == Connection.ClientLeftId) ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs((ushort)m.GetInt()));
					else if (handlers.TryGetValue(m.Id, out Action<Message> h)) h(m);
					break;
			}
		}

		private void SendConnect()
		{
			attempts++;
			lastAttempt = DateTime.UtcNow;
			conn.Raw(connectPacket);
		}

		private void Fail(RejectReason reason, Message message)
		{
			Close();
			ConnectionFailed?.Invoke(this, new ConnectionFailedEventArgs(reason, message));
		}

		private void LostConnection(DisconnectReason reason)
		{
			Close();
			Disconnected?.Invoke(this, new DisconnectedEventArgs(reason));
		}

		private void Close()
		{
			state = State.NotConnected;
			sock?.Dispose();
			sock = null;
		}

		/// <summary>The static void X(Message) methods marked [MessageHandler(id, group)] in every loaded assembly.</summary>
		private static Dictionary<ushort, Action<Message>> FindHandlers(byte group)
		{
			var found = new Dictionary<ushort, Action<Message>>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						MessageHandlerAttribute attr;
						// Attributes of other assemblies may name types that can't be loaded here.
						try { attr = m.GetCustomAttribute<MessageHandlerAttribute>(); } catch (TypeLoadException) { continue; }
						ParameterInfo[] ps = m.GetParameters();
						// Instance methods and methods with any other signature are skipped here
						// without an error. Riptide throws for a handler that is not static, and
						// for one whose signature fits neither a client nor a server handler.
						if (attr == null || attr.GroupId != group || ps.Length != 1 || ps[0].ParameterType != typeof(Message)) continue;
						// If two methods use the same id, the first one found is kept and the
						// second is ignored. Riptide throws a DuplicateHandlerException instead.
						found.TryAdd(attr.MessageId, (Action<Message>)m.CreateDelegate(typeof(Action<Message>)));
					}
			}
			return found;
		}
	}
}
