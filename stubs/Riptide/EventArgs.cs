// Stands in for the RiptideNetworking library: the event arguments and reasons its events carry.
using System;

namespace Riptide
{
	/// <summary>
	/// The real library's RejectReason and DisconnectReason have more members than these two, such
	/// as ServerFull.
	/// </summary>
	public enum RejectReason : byte { NoConnection, Rejected }
	public enum DisconnectReason : byte { Disconnected, TimedOut, Kicked, ServerStopped }

	public class ConnectionFailedEventArgs : EventArgs
	{
		public readonly RejectReason Reason;
		public readonly Message Message;
		public ConnectionFailedEventArgs(RejectReason reason, Message message) { Reason = reason; Message = message; }
	}
	public class DisconnectedEventArgs : EventArgs
	{
		public readonly DisconnectReason Reason;
		public DisconnectedEventArgs(DisconnectReason reason) { Reason = reason; }
	}
	public class ClientDisconnectedEventArgs : EventArgs
	{
		public readonly ushort Id;
		public ClientDisconnectedEventArgs(ushort id) { Id = id; }
	}
	public class ServerConnectedEventArgs : EventArgs
	{
		public readonly ushort Id;
		public ServerConnectedEventArgs(ushort id) { Id = id; }
	}
	public class MessageReceivedEventArgs : EventArgs
	{
		public readonly ushort FromClientId;
		public readonly ushort MessageId;
		public readonly Message Message;
		public MessageReceivedEventArgs(ushort from, ushort id, Message message) { FromClientId = from; MessageId = id; Message = message; }
	}
}
