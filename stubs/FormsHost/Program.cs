// Starts the campus app on the headless head: dotnet run --project stubs/FormsHost -- --server URL
// [--data FOLDER] [--token PUSH_TOKEN]. Reads one command a line from stdin.
using System;
using FormsHost;

string server = "http://127.0.0.1:8080", data = null, token = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--server") server = args[i + 1];
    else if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--token") token = args[i + 1];
}

var app = Head.Start(server, data, token);
Console.WriteLine(Screen.Help);
Console.Write(Screen.Render());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    var error = Screen.Execute(line);
    if (error != null)
        Console.WriteLine(error);
    Console.Write(Screen.Render());
}
app.SendSleep();
Head.Settle();
