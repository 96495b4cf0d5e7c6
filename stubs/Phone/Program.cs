// The start: a stand-in for the phone with a typed-command shell. It starts the server stand-in
// on port 5080 (data from stubs/Server/data.json, or the file given as the first argument),
// starts the app and reads commands from standard input.
using System;
using System.IO;
using ObroZa.Stubs;

var data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data.json");
using var server = new CoopServer(data, 5080);
server.Start();
var phone = new Phone(server);
Console.WriteLine("screen: " + phone.ScreenName);
Console.WriteLine("commands: show, type NAME TEXT, tap NAME|TEXT, pick NAME INDEX, switch NAME on|off, select NAME INDEX, yes, no, ok, sleep, resume, notify TOPIC TEXT, quit");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    foreach (var output in phone.Do(line))
        Console.WriteLine(output);
