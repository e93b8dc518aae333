// Runs the example game on the stand-in Android: dotnet run --project examples/EngineExample
// (start stubs/Balancer first for the bus). Reads the device's commands from stdin and prints
// what the bus receives and which intents the activity starts.
using System;
using Android.App;
using EngineExample;
using Zero.Bus;
using Zero.Games.Engine;

// The profiler's collector on this machine (a sink that only reads is enough: nc -l 127.0.0.1 30000).
Profiler.Address = "127.0.0.1";
var activity = new ExampleActivity();
var device = new Device(activity);
device.Start();
var bus = Platform.Kernel.Get<IBus>();
foreach (var topic in new[] { "system.connection", "system.connection.error", "system.connection.disconnect", "system.connection.reconnect", "platform.back", "platform.pause", "platform.resume" })
    bus.Subcribe(topic, data => Console.WriteLine("bus: " + topic + (data != null ? " " + data : "")));
foreach (var type in new[] { typeof(ProxyResponse), typeof(Welcome2), typeof(Welcome), typeof(ReconnectResponse) })
    bus.Subcribe(type, message => Console.WriteLine("bus: received " + message.GetType().Name));
Console.WriteLine(Device.Help);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    if (!device.Execute(line))
        break;
}
