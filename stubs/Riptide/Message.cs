// Stands in for the RiptideNetworking library: a message is a send mode, an id and a body of little-endian values.
using System;
using System.Collections.Generic;
using System.Text;

namespace Riptide
{
	public enum MessageSendMode : byte { Unreliable = 0, Reliable = 1 }

	/// <summary>Marks a static void X(Message) method that Client.Update runs for each message with this id.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MessageHandlerAttribute : Attribute
	{
		public readonly ushort MessageId;
		public readonly byte GroupId;
		public MessageHandlerAttribute(ushort messageId, byte groupId = 0) { MessageId = messageId; GroupId = groupId; }
	}

	public sealed class Message
	{
		public MessageSendMode SendMode { get; private set; }
		public ushort Id { get; private set; }
		private readonly List<byte> data = new List<byte>();
		private int readPos;

		public static Message Create(MessageSendMode sendMode) => new Message { SendMode = sendMode };
		public static Message Create(MessageSendMode sendMode, ushort id) => new Message { SendMode = sendMode, Id = id };
		internal static Message FromBytes(ushort id, byte[] bytes, int offset)
		{
			var m = new Message { Id = id };
			for (int i = offset; i < bytes.Length; i++) m.data.Add(bytes[i]);
			return m;
		}
		internal byte[] Body => data.ToArray();

		public Message AddInt(int value) { data.AddRange(BitConverter.GetBytes(value)); return this; }
		public Message AddFloat(float value) { data.AddRange(BitConverter.GetBytes(value)); return this; }
		public Message AddString(string value)
		{
			byte[] b = Encoding.UTF8.GetBytes(value ?? "");
			AddInt(b.Length);
			data.AddRange(b);
			return this;
		}
		public Message Add(string value) => AddString(value);

		private byte[] Take(int n)
		{
			// Running short throws here, while the real Riptide Message logs an error and returns
			// the type's default instead, so a short read that passes there fails in this stub.
			if (readPos + n > data.Count) throw new InvalidOperationException("Message has too few bytes left to read.");
			byte[] b = data.GetRange(readPos, n).ToArray();
			readPos += n;
			return b;
		}
		public int GetInt() => BitConverter.ToInt32(Take(4), 0);
		public float GetFloat() => BitConverter.ToSingle(Take(4), 0);
		public string GetString() => Encoding.UTF8.GetString(Take(GetInt()));
	}
}
