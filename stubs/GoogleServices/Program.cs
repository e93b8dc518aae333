// Runs the Google services stand-in: dotnet run --project stubs/GoogleServices -- [PORT]
using System;
using System.Threading;
using GoogleServices;

var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
using (var server = new GoogleServer(port).Start())
{
    Console.WriteLine("Google services stand-in on " + server.Url);
    Thread.Sleep(Timeout.Infinite);
}
