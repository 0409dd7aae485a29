// Stands in for the game's multiplayer server: keeps each client's name, cosmetics, channel and ability and relays messages.
using System;
using System.Collections.Generic;
using System.Threading;
using Riptide;

namespace RelayStandIn
{
	/// <summary>
	/// Client → server ids: 1 con-info, 2 change channel, 3 transform, 4 enter channel, 5 ability, 6 command, 7 usage,
	/// 8 name, 9 custom-skin path, 10 chat, 11 global chat, 12 meow. Server → client ids: 1 PosRot, 2 PlayerInfo,
	/// 3 ability, 4 usage, 5 chat, 6 custom skin, 7 global chat, 8 meow.
	/// </summary>
	public sealed class RelayServer
	{
		public const int ProtocolVersion = 2;
		public const ushort DefaultPort = 25595;

		private sealed class Peer
		{
			public ushort Id;
			public string Name = "";
			public int Skin, Hat, Particle, Glasses, Ability;
			public int Channel = -1; // -1: in no channel
		}

		public readonly Server Server = new Server();
		private readonly Dictionary<ushort, Peer> peers = new Dictionary<ushort, Peer>();

		/// <summary>Listens on 127.0.0.1:port (0 picks a free port, see Port); call Update to serve.</summary>
		public RelayServer(ushort port)
		{
			// A refused client reads the reason as an int: 1 = client and server version do not match.
			Server.CheckConnection = payload => payload.GetInt() == ProtocolVersion ? null : Message.Create(MessageSendMode.Reliable).AddInt(1);
			Server.ClientConnected += (s, e) => { peers[e.Id] = new Peer { Id = e.Id }; Console.WriteLine("Client " + e.Id + " connected"); };
			Server.ClientDisconnected += (s, e) => { peers.Remove(e.Id); Console.WriteLine("Client " + e.Id + " left"); };
			Server.MessageReceived += (s, e) => { if (peers.TryGetValue(e.FromClientId, out Peer p)) Relay(p, e.MessageId, e.Message); };
			Server.Start(port);
		}

		public int Port => Server.Port;
		public void Update() => Server.Update();
		public void Stop() => Server.Stop();

		/// <summary>Serves on the calling thread until the token is cancelled.</summary>
		public static void Run(ushort port, CancellationToken token)
		{
			var relay = new RelayServer(port);
			Console.WriteLine("Relay server listening on 127.0.0.1:" + relay.Port);
			while (!token.IsCancellationRequested)
			{
				relay.Update();
				Thread.Sleep(1);
			}
			relay.Stop();
		}

		private void Relay(Peer p, ushort id, Message m)
		{
			switch (id)
			{
				case 1: p.Skin = m.GetInt(); p.Hat = m.GetInt(); p.Particle = m.GetInt(); p.Glasses = m.GetInt(); InfoToOthers(p); break;
				case 8: p.Name = m.GetString(); InfoToOthers(p); break;
				case 2: p.Channel = -1; InfoToOthers(p); break;
				case 4:
					p.Channel = m.GetInt();
					foreach (Peer o in Others(p))
					{
						Server.Send(Info(p), o.Id);
						Server.Send(Info(o), p.Id);
						Server.Send(Message.Create(MessageSendMode.Reliable, 3).AddInt(o.Id).AddInt(o.Ability), p.Id);
					}
					break;
				case 3:
					var pos = Message.Create(MessageSendMode.Unreliable, 1).AddInt(p.Id);
					for (int i = 0; i < 9; i++) pos.AddFloat(m.GetFloat());
					ToOthers(p, pos, sameChannel: true);
					break;
				case 5: p.Ability = m.GetInt(); ToOthers(p, Message.Create(MessageSendMode.Reliable, 3).AddInt(p.Id).AddInt(p.Ability), false); break;
				case 7: ToOthers(p, Message.Create(MessageSendMode.Unreliable, 4).AddInt(p.Id), true); break;
				case 9: ToOthers(p, Message.Create(MessageSendMode.Reliable, 6).AddInt(p.Id).AddString(m.GetString()), false); break;
				case 10: // the client doesn't echo its own line, so the sender gets it too
					var chat = Message.Create(MessageSendMode.Reliable, 5).AddString(p.Name + ": " + m.GetString());
					foreach (Peer o in peers.Values) if (o.Channel == p.Channel) Server.Send(chat, o.Id);
					break;
				case 11: Server.SendToAll(Message.Create(MessageSendMode.Reliable, 7).AddString(p.Name + ": " + m.GetString()), 0); break;
				case 12: ToOthers(p, Message.Create(MessageSendMode.Unreliable, 8).AddInt(p.Id), true); break;
				case 6: Console.WriteLine("Command from " + p.Id + ": " + m.GetString() + " " + m.GetString()); break;
			}
		}

		private IEnumerable<Peer> Others(Peer p)
		{
			foreach (Peer o in new List<Peer>(peers.Values)) if (o != p) yield return o;
		}

		private void ToOthers(Peer p, Message m, bool sameChannel)
		{
			foreach (Peer o in Others(p)) if (!sameChannel || o.Channel == p.Channel) Server.Send(m, o.Id);
		}

		private void InfoToOthers(Peer p)
		{
			foreach (Peer o in Others(p)) Server.Send(Info(p), o.Id);
		}

		/// <summary>PlayerInfo about p: id, channel, cosmetics and name; a receiver in another channel reads only the channel.</summary>
		private static Message Info(Peer p)
		{
			// Always whole: the client reads the rest when the channel is the last one it entered, which it keeps after leaving.
			return Message.Create(MessageSendMode.Reliable, 2).AddInt(p.Id).AddInt(p.Channel).AddInt(p.Skin).AddInt(p.Hat).AddInt(p.Particle).AddInt(p.Glasses).AddString(p.Name);
		}
	}
}
