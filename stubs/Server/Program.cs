// Stands in for the game's servers: runs the relay on 127.0.0.1:25595 and the skins host on 127.0.0.1:25596 (or the ports given) until Ctrl+C.
using System;
using System.Threading;
using RelayStandIn;

var cts = new CancellationTokenSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; cts.Cancel(); };
var skins = new SkinsHost(args.Length > 1 ? int.Parse(args[1]) : SkinsHost.DefaultPort);
Console.WriteLine("Skins host listening on http://127.0.0.1:" + skins.Port);
RelayServer.Run(args.Length > 0 ? ushort.Parse(args[0]) : RelayServer.DefaultPort, cts.Token);
skins.Stop();
