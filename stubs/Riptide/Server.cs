// Stands in for the RiptideNetworking library: the server side, enough for the relay server stand-in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Riptide
{
	public class Server
	{
		private UdpClient sock;
		private readonly Dictionary<IPEndPoint, Connection> byEnd = new Dictionary<IPEndPoint, Connection>();
		private readonly Dictionary<ushort, Connection> clients = new Dictionary<ushort, Connection>();
		private ushort nextId = 1;

		/// <summary>Looks at a connect payload: returns null to accept, or the message the refused client gets.</summary>
		public Func<Message, Message> CheckConnection;

		public event EventHandler<ServerConnectedEventArgs> ClientConnected;
		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		public bool IsRunning => sock != null;
		public int Port => ((IPEndPoint)sock.Client.LocalEndPoint).Port;
		public IEnumerable<ushort> ClientIds => clients.Keys;

		/// <summary>Listens on 127.0.0.1:port (0 picks a free port; read it from Port).</summary>
		public void Start(ushort port)
		{
			sock = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
		}

		public void Stop()
		{
			if (sock == null) return;
			foreach (Connection c in clients.Values) c.Raw(new[] { (byte)Kind.Disconnect, (byte)DisconnectReason.ServerStopped });
			clients.Clear();
			byEnd.Clear();
			sock.Dispose();
			sock = null;
		}

		public void Send(Message message, ushort toClient)
		{
			if (clients.TryGetValue(toClient, out Connection c)) c.Send(message);
		}

		public void SendToAll(Message message, ushort exceptToClientId)
		{
			foreach (Connection c in new List<Connection>(clients.Values))
				if (c.Id != exceptToClientId) c.Send(message);
		}

		/// <summary>Drains the received datagrams, raising the events on the calling thread, and drops silent clients.</summary>
		public void Update()
		{
			while (sock != null && sock.Available > 0)
			{
				byte[] d;
				IPEndPoint from = null;
				try { d = sock.Receive(ref from); } catch (SocketException) { continue; }
				if (d.Length > 0) Handle(d, from);
			}
			foreach (Connection c in new List<Connection>(clients.Values))
				if (sock != null && !c.Tick()) Drop(c);
		}

		private void Handle(byte[] d, IPEndPoint from)
		{
			byEnd.TryGetValue(from, out Connection c);
			if ((Kind)d[0] == Kind.Connect)
			{
				if (c == null)
				{
					Message refusal = CheckConnection?.Invoke(Message.FromBytes(0, d, 1));
					if (refusal != null) { Connection.Raw(sock, from, Connection.Packet(Kind.Reject, Array.Empty<byte>(), refusal.Body)); return; }
					while (nextId == 0 || nextId == Connection.ClientLeftId || clients.ContainsKey(nextId)) nextId++;
					c = new Connection(sock, from) { Id = nextId++ };
					byEnd[from] = c;
					clients[c.Id] = c;
					c.Raw(Connection.Packet(Kind.Accept, BitConverter.GetBytes(c.Id), Array.Empty<byte>()));
					ClientConnected?.Invoke(this, new ServerConnectedEventArgs(c.Id));
				}
				else c.Raw(Connection.Packet(Kind.Accept, BitConverter.GetBytes(c.Id), Array.Empty<byte>())); // the accept was lost
				return;
			}
			if (c == null) return;
			if ((Kind)d[0] == Kind.Disconnect) { Drop(c); return; }
			Message m = c.Receive(d);
			if (m != null) MessageReceived?.Invoke(this, new MessageReceivedEventArgs(c.Id, m.Id, m));
		}

		/// <summary>Forgets a client and tells the others (the client's ClientDisconnected).</summary>
		private void Drop(Connection c)
		{
			if (!clients.Remove(c.Id)) return;
			byEnd.Remove(c.End);
			ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs(c.Id));
			SendToAll(Message.Create(MessageSendMode.Reliable, Connection.ClientLeftId).AddInt(c.Id), 0);
		}
	}
}
