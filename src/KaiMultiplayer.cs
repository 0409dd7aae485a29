/*
 * Keeps a Riptide client connected to a multiplayer server and mirrors other players' state into
 * static tables keyed by peer id. _Ready creates the client and reads command-line overrides.
 * _Process pumps the client each frame, so message handlers and connection events run on the main
 * thread. Connect wires the connection events: they send the name and cosmetics on join, and
 * reconnect after a disconnect or a failure that is not a rejection. Handlers fill the tables and
 * raise static events for listeners, each send method builds one message with a fixed id, and
 * custom skins download over HTTP on worker threads.
 */
using Godot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;


public partial class KaiMultiplayer : Node{
	/// <summary>
	/// Created in _Ready; Connect, Update and every send method dereference it, so they need the
	/// node to be ready first.
	/// </summary>
	public static Riptide.Client client;
	/// <summary>
	/// Set in _Ready; LoadCustomSkin logs through it with CallDeferred because it runs off the main
	/// thread.
	/// </summary>
	private static GameManager gameManager;
	/// <summary>
	/// Set from the int in a rejection message and cast to byte, so only the low 8 bits survive:
	/// 300 becomes 44.
	/// </summary>
	public static byte rejectreason;

	//Connection info
	public static Dictionary<int,int> channels = new Dictionary<int,int>();
	/// <summary>
	/// Peer ids in the order PlayerInfo first saw them; the Contains check keeps each id once.
	/// </summary>
	public static List<int> ids = new List<int>();
	public static Dictionary<int,int> Abilities = new Dictionary<int,int>();
	public static Dictionary<int,NetworkPeerTransform> transforms = new Dictionary<int,NetworkPeerTransform>();
	public static Dictionary<int,NetworkPeerInfo> peerinfo = new Dictionary<int,NetworkPeerInfo>();
	// Concurrent, as skin download threads add to it while the main thread reads and removes.
	public static ConcurrentDictionary<int,ImageTexture> customskins = new ConcurrentDictionary<int,ImageTexture>();
	/// <summary>
	/// Set by EnterChannel; PlayerInfo stores peerinfo only for peers whose channel equals this.
	/// </summary>
	public static int currentchannel;

	// Events
	public static event EventHandler UserUpdate = delegate {};
	/// <summary>
	/// Each event starts with an empty delegate, so raising it with no subscribers does not throw.
	/// </summary>
	public static event EventHandler Dropped = delegate {};
	public static event EventHandler<AbilityEventArgs> AbilityUpdate = delegate {};
	public static event EventHandler<AbilityEventArgs> UsageUpdate = delegate {};
	/// <summary>
	/// Raised on the skin download thread, so its listeners run off the main thread.
	/// </summary>
	public static event EventHandler<AbilityEventArgs> SkinLoaded = delegate {};
	public static event EventHandler<AbilityEventArgs> Meowed = delegate {};

	//Leaving all these things as is, just in case
	private static readonly int ProtocolVersion = 2;
	public static bool sentSkin = false;
	public static bool internalserver = false;
	public static string address = "203.0.113.10:25595";
	/// <summary>
	/// Read as host:port; LoadCustomSkin splits it at the last colon.
	/// </summary>
	public static string skinserver = "https://skins.example:443";
	private static Thread skinThread;

	public static void Connect(){
		// The guard stops a second attempt while one is active; the connect message carries
		// ProtocolVersion.
		if(client.IsConnected == false && client.IsConnecting == false){
			Riptide.Message msg = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable);
			msg.AddInt(ProtocolVersion);
			// With the GPT save flag set, the client targets port 25595 on the local machine
			// instead of address.
			if(Flags.array[(int)Flags.Saves.GPT] == false){
				if(client.Connect(address, 5, 0, msg)){
					GD.Print("Attempting connection...");
				}
			}else{
				if(client.Connect("127.0.0.1:25595", 5, 0, msg)){
					GD.Print("Attempting connection...");
				}
			}
			// SendName and SendConInfo remove themselves when they run, and OnFail removes them from
			// an attempt that fails, so they fire once per connection even though Connect adds them again.
			client.Connected += SendName;
			client.Connected += SendConInfo;
			// OnFail's retry branch and OnDisconnect remove these three before calling Connect
			// again, so each stays subscribed once.
			client.ConnectionFailed += OnFail;
			client.ClientDisconnected += OnDrop;
			client.Disconnected += OnDisconnect;
		}
	}
	/// <summary>
	/// Runs when another peer leaves; it drops that id from every per-peer table, using TryRemove
	/// on the concurrent one, then refreshes listeners.
	/// </summary>
	private static void OnDrop(object sender, Riptide.ClientDisconnectedEventArgs e){
		var Id = e.Id;
		ids.Remove(Id);
		peerinfo.Remove(Id);
		transforms.Remove(Id);
		channels.Remove(Id);
		Abilities.Remove(Id);
		customskins.TryRemove(Id, out _);
		UserUpdate(null, EventArgs.Empty);
	}
	/// <summary>
	/// A server rejection keeps its reason for the menus and stops retrying; timeouts and other failures retry straight away.
	/// </summary>
	private static void OnFail(object sender, Riptide.ConnectionFailedEventArgs e){
		client.Connected -= SendName;
		client.Connected -= SendConInfo;
		// A rejection leaves the handlers subscribed and does not retry; the server's message
		// holds an int reason.
		if(e.Reason == Riptide.RejectReason.Rejected){
			GameManager.offline = true;
			OS.Alert("Denied by server.", "Connection failed.");
			rejectreason = (byte)e.Message.GetInt();
		}else{
			GD.Print("Failed to connect " + e.Reason);
			client.ConnectionFailed -= OnFail;
			client.ClientDisconnected -= OnDrop;
			client.Disconnected -= OnDisconnect;
			Connect();
		}
	}

	public override void _Ready(){
		client = new Riptide.Client();
		// Substring skips the prefix: "--server=" is 9 characters and "--skins=" is 8, so
		// "--skins=host:8080" yields "host:8080".
		foreach(string arg in OS.GetCmdlineUserArgs()){if(arg.StartsWith("--server=")){address = arg.Substring(9);}if(arg.StartsWith("--skins=")){skinserver = arg.Substring(8);}}
		// Always mode keeps _Process pumping the network while the scene tree is paused.
		ProcessMode = ProcessModeEnum.Always;
		gameManager = GetNode<GameManager>("/root/GameManager");
	}

	private static void OnDisconnect(object sender, Riptide.DisconnectedEventArgs e){
		// A kick ends the whole process rather than reconnecting.
		if(e.Reason == Riptide.DisconnectReason.Kicked){System.Environment.Exit(0);}
		// customskins is not cleared here, unlike in OnDrop.
		ids.Clear();
		transforms.Clear();
		peerinfo.Clear();
		channels.Clear();
		Abilities.Clear();
		UserUpdate(null, EventArgs.Empty);
		client.ConnectionFailed -= OnFail;
		client.ClientDisconnected -= OnDrop;
		client.Disconnected -= OnDisconnect;
		Connect();
		// Subscribed after Connect, so it fires on the next successful connection and then removes
		// itself.
		client.Connected += Rejoined;
	}
	// Dropped is raised once the new connection is up, so what its listeners send reaches the server.
	private static void Rejoined(object sender, EventArgs e){
		client.Connected -= Rejoined;
		Dropped(null, EventArgs.Empty);
	}
	public override void _Process(double delta){
		Update();
	}
	public static void SendConInfo(object sender, EventArgs e){
		client.Connected -= SendConInfo;
		// Payload is the skin, then three cosmetic ids in array order; when custom skins are on,
		// that message is queued first.
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Reliable, 1);
		message.AddInt(GameManager.currSkin);
		message.AddInt(GameManager.CosmeticIds[0]);
		message.AddInt(GameManager.CosmeticIds[1]);
		message.AddInt(GameManager.CosmeticIds[2]);
		if(GameManager.usecustomskin == true){SendCustomSkin();}
		client.Send(message);
	}
	public static void SendName(object sender, EventArgs e){
		client.Connected -= SendName;
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 8);
		message.AddString(GameManager.username);
		client.Send(message);
	}

	/// <summary>
	/// client.Update handles queued incoming messages and raises the handlers and events on the
	/// calling thread.
	/// </summary>
	public static void Update() {
		client.Update();
	}

	/// <summary>
	/// The id passed in is not used; the own entry is dropped from channels, and the message itself
	/// has no payload.
	/// </summary>
	public static void ChangeChannel(int channelid){
		channels.Remove(client.Id);
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 2);
		client.Send(message);
	}
	public static void EnterChannel(int channelid){
		currentchannel = channelid;
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 4);
		message.AddInt(channelid);
		client.Send(message);
	}

	public static void SendCustomSkin(){
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Reliable, 9);
		message.AddString(GameManager.customskinpath);
		GameManager.PrintDebug("Sending skin " + GameManager.customskinpath, GameManager.OutputType.Standard);
		client.Send(message);
	}
	/// <summary>
	/// Nine floats in a fixed order: position, rotation and look, each X, Y, Z.
	/// </summary>
	public static void SendTransform(Vector3 pos, Vector3 rot, Vector3 look){
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 3);
		message.AddFloat(pos.X);
		message.AddFloat(pos.Y);
		message.AddFloat(pos.Z);
		message.AddFloat(rot.X);
		message.AddFloat(rot.Y);
		message.AddFloat(rot.Z);
		message.AddFloat(look.X);
		message.AddFloat(look.Y);
		message.AddFloat(look.Z);
		client.Send(message);
	}
	public static void SendAbility(int Ability){
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 5);
		message.AddInt(Ability);
		client.Send(message);
	}
	public static void SendCommand(string cmd, string arg){
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 6);
			message.AddString(cmd);
			message.AddString(arg);
		client.Send(message);
	}
	public static void SendAbilUsage(){
		Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 7);
		client.Send(message);
	}
	/// <summary>
	/// Handler ids number messages from the server and are separate from the ids used when sending,
	/// so both sides can use 1.
	/// </summary>
	[Riptide.MessageHandler(1)]
	private static void PosRot(Riptide.Message data){
		int id = data.GetInt();
		// Replaces the whole entry and creates it on first sight; it does not add the id to ids.
		transforms[id] = new NetworkPeerTransform{
			Pos = new Vector3(data.GetFloat(),data.GetFloat(),data.GetFloat()),
			Rot = new Vector3(data.GetFloat(),data.GetFloat(),data.GetFloat()),
			Look = new Vector3(data.GetFloat(),data.GetFloat(),data.GetFloat())
		};
	}
	[Riptide.MessageHandler(2)]
	private static void PlayerInfo(Riptide.Message data){
		int id = data.GetInt();
		if(ids.Contains(id) == false){
			ids.Add(id);
		}
		// The channel is read before the cosmetics. Example: with currentchannel 2 and a peer in
		// channel 3, ids and channels update, the rest of the message is left unread, peerinfo
		// keeps any old entry, and UserUpdate still fires.
		channels[id] = data.GetInt();
		if(channels[id] != currentchannel){
			UserUpdate(null, EventArgs.Empty);
			return;
		}
		peerinfo[id] = new NetworkPeerInfo{
			skin = data.GetInt(),
			hat = data.GetInt(),
			particle = data.GetInt(),
			glasses = data.GetInt(),
			name = data.GetString(),
		};
		
		UserUpdate(null, EventArgs.Empty);
	}
	[Riptide.MessageHandler(5)]
	private static void ReceiveMessage(Riptide.Message data){
		GameUI.log(data.GetString());
	}
	[Riptide.MessageHandler(3)]
	private static void ReceiveAbility(Riptide.Message data){
		int id = data.GetInt();
		// Keeps only the latest ability per peer; the event carries just the id, so listeners read
		// the value from Abilities.
		Abilities[id] = data.GetInt();
		AbilityEventArgs args = new AbilityEventArgs{
			id = id,
		};
		AbilityUpdate(null, args);
	}
	[Riptide.MessageHandler(4)]
	public static void RecieveUsage(Riptide.Message recieve) {
		int id = recieve.GetInt();
		AbilityEventArgs args = new AbilityEventArgs{
			id = id,
		};
		UsageUpdate(null, args);
	}
	[Riptide.MessageHandler(6)]
	public static void RecieveCustomSkin(Riptide.Message recieve) {
		// With custom content disabled, the id and url are not read at all.
		if(GameManager.LoadCustomContent == false){return;}
		GD.Print("Got Custom Skin");
		int id = recieve.GetInt();
		string url = recieve.GetString();
		if(customskins.ContainsKey(id) == false){	
			// The download runs on its own thread because LoadCustomSkin blocks while polling. Its
			// result, which may be null, is stored before SkinLoaded fires, so a null entry still
			// counts as present for later messages.
			skinThread = new Thread(() => {
				customskins[id] = LoadCustomSkin(url);
				AbilityEventArgs args = new AbilityEventArgs{id = id,};
				SkinLoaded(null, args);
			});
			skinThread.Start();
		}
	}
	[Riptide.MessageHandler(7)]
	public static void ReceiveMessageGlobal(Riptide.Message recieve) {
		GD.Print("got global");
		GameUI.ailog(recieve.GetString());
	}
	[Riptide.MessageHandler(8)]
	public static void RecieveMeow(Riptide.Message recieve) {
		int id = recieve.GetInt();
		AbilityEventArgs args = new AbilityEventArgs{
			id = id,
		};
		Meowed(null, args);
	}
	public static void SendMessage(string message){
		Riptide.Message msg = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 10);
		// Uses the Message.Add overload for string.
		msg.Add(message);
		client.Send(msg);
	}
	public static void SendMessageGlobal(string message){
		Riptide.Message msg = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 11);
		msg.Add(message);
		client.Send(msg);
	}
	public static void SendMeow(){
		Riptide.Message msg = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, 12);
		client.Send(msg);
	}
	/// <summary>
	/// Blocking fetch of "/" + key from skinserver. It polls every 100 ms through connect and
	/// resolve, then request, then body. It returns null when there is no response; otherwise it
	/// decodes the body as PNG.
	/// </summary>
	public static ImageTexture LoadCustomSkin(string key) {
		var http = new Godot.HttpClient();
		int colon = skinserver.LastIndexOf(':');
		// Example: "host:8080" gives host "host" and port 8080.
		http.ConnectToHost(skinserver.Substring(0, colon), int.Parse(skinserver.Substring(colon + 1)));
		while(http.GetStatus() == Godot.HttpClient.Status.Connecting || http.GetStatus() == Godot.HttpClient.Status.Resolving){
			http.Poll();
			OS.DelayMsec(100);
		}
		string[] headers = new string[]{"User-Agent: SkinFetcher/1.0 (Godot)", "Accept: */*"};
		http.Request(Godot.HttpClient.Method.Get, "/" + key, headers, "");
		GD.Print(key);
		while(http.GetStatus() == Godot.HttpClient.Status.Requesting){
			http.Poll();
			OS.DelayMsec(100);
		}
		if(http.HasResponse() == false){http.Close(); return null;}
		List<byte> body = new List<byte>();
		// An empty chunk means nothing is buffered yet, so the loop waits; it ends once the status
		// leaves Body.
		while(http.GetStatus() == Godot.HttpClient.Status.Body){
			http.Poll();
			byte[] chunk = http.ReadResponseBodyChunk();
			if(chunk.Length == 0){
				OS.DelayMsec(100);
			}else{
				body.AddRange(chunk);
			}
		}
		http.Close();
		byte[] ImageData = body.ToArray();
		
		Image image = new Image();
		image.LoadPngFromBuffer(ImageData);
		// CallDeferred queues the log call on the main thread; the output type is passed as an
		// int.
		gameManager.CallDeferred("PrintDebug", "Downloaded " + ImageData.Length + " bytes of data.", (int)GameManager.OutputType.Success);
		ImageTexture skin = new ImageTexture();
		skin.SetImage(image);
		return skin;
	}
}
