// Stands in for the game's multiplayer server: runs the relay on 127.0.0.1:25595 (or the port given) until Ctrl+C.
using System;
using System.Threading;
using RelayStandIn;

var cts = new CancellationTokenSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; cts.Cancel(); };
RelayServer.Run(args.Length > 0 ? ushort.Parse(args[0]) : RelayServer.DefaultPort, cts.Token);
