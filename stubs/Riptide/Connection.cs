// Stands in for the RiptideNetworking library: one peer's UDP link (datagram kinds, reliable resend, acks, heartbeats).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Riptide
{
	/// <summary>
	/// Datagram = one kind byte, then: Connect payload | Accept ushort id | Reject payload | Unreliable ushort msgId, body |
	/// Reliable ushort seq, ushort msgId, body | Ack ushort seq | Heartbeat | Disconnect byte reason. Values are little-endian.
	/// </summary>
	internal enum Kind : byte { Connect = 1, Accept, Reject, Unreliable, Reliable, Ack, Heartbeat, Disconnect }

	internal sealed class Connection
	{
		internal const ushort ClientLeftId = ushort.MaxValue; // server notice "client <int id> dropped", sent reliable
		internal static readonly TimeSpan Resend = TimeSpan.FromMilliseconds(200), Beat = TimeSpan.FromSeconds(1), Timeout = TimeSpan.FromSeconds(5);

		internal readonly IPEndPoint End;
		internal ushort Id;
		internal DateTime LastHeard = DateTime.UtcNow;
		private DateTime lastSent = DateTime.UtcNow;
		private readonly UdpClient sock;
		private ushort nextSeq;
		private readonly Dictionary<ushort, (byte[] bytes, DateTime sent)> unacked = new Dictionary<ushort, (byte[], DateTime)>();
		private readonly HashSet<ushort> seen = new HashSet<ushort>();
		private readonly Queue<ushort> seenOrder = new Queue<ushort>();

		internal Connection(UdpClient sock, IPEndPoint end) { this.sock = sock; End = end; }

		internal static void Raw(UdpClient sock, IPEndPoint end, byte[] bytes)
		{
			try { sock.Send(bytes, bytes.Length, end); } catch (SocketException) { } catch (ObjectDisposedException) { }
		}
		internal void Raw(byte[] bytes) { Raw(sock, End, bytes); lastSent = DateTime.UtcNow; }
		internal static byte[] Packet(Kind kind, byte[] head, byte[] body)
		{
			var b = new byte[1 + head.Length + body.Length];
			b[0] = (byte)kind;
			head.CopyTo(b, 1);
			body.CopyTo(b, 1 + head.Length);
			return b;
		}

		internal void Send(Message message)
		{
			byte[] id = BitConverter.GetBytes(message.Id);
			if (message.SendMode == MessageSendMode.Unreliable) { Raw(Packet(Kind.Unreliable, id, message.Body)); return; }
			ushort seq = nextSeq++;
			byte[] bytes = Packet(Kind.Reliable, new[] { (byte)seq, (byte)(seq >> 8), id[0], id[1] }, message.Body);
			unacked[seq] = (bytes, DateTime.UtcNow);
			Raw(bytes);
		}

		/// <summary>Resends unacknowledged reliable datagrams and keeps the link alive; false once the peer went silent.</summary>
		internal bool Tick()
		{
			DateTime now = DateTime.UtcNow;
			foreach (ushort seq in new List<ushort>(unacked.Keys))
				if (now - unacked[seq].sent > Resend) { Raw(unacked[seq].bytes); unacked[seq] = (unacked[seq].bytes, now); }
			if (now - lastSent > Beat) Raw(new[] { (byte)Kind.Heartbeat });
			return now - LastHeard < Timeout;
		}

		/// <summary>Takes a datagram from this peer; returns the message it carries, or null (ack, heartbeat, duplicate).</summary>
		internal Message Receive(byte[] d)
		{
			LastHeard = DateTime.UtcNow;
			switch ((Kind)d[0])
			{
				case Kind.Unreliable when d.Length >= 3:
					return Message.FromBytes(BitConverter.ToUInt16(d, 1), d, 3);
				case Kind.Reliable when d.Length >= 5:
					ushort seq = BitConverter.ToUInt16(d, 1);
					Raw(new[] { (byte)Kind.Ack, d[1], d[2] });
					if (!seen.Add(seq)) return null;
					seenOrder.Enqueue(seq);
					if (seenOrder.Count > 8192) seen.Remove(seenOrder.Dequeue());
					return Message.FromBytes(BitConverter.ToUInt16(d, 3), d, 5);
				case Kind.Ack when d.Length >= 3:
					unacked.Remove(BitConverter.ToUInt16(d, 1));
					return null;
				default:
					return null;
			}
		}
	}
}
