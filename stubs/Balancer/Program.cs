// Runs the balancer stand-in: dotnet run --project stubs/Balancer -- [BALANCER_PORT [GAME_PORT]]
using System;
using System.Threading;
using Balancer;

var balancerPort = args.Length > 0 ? int.Parse(args[0]) : 9013;
var gamePort = args.Length > 1 ? int.Parse(args[1]) : balancerPort + 1;
using (var server = new BalancerServer(balancerPort, gamePort).Start())
{
    Console.WriteLine("Balancer on 127.0.0.1:" + server.BalancerPort + ", game server on 127.0.0.1:" + server.GamePort);
    Thread.Sleep(Timeout.Infinite);
}
