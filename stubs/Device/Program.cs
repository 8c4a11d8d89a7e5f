// Stands in for launching the app on a device: the start command, booting the app against the server replacement and taking one command a line.
using System;
using System.IO;
using RalnoTix.Device;
using RalnoTix.Server;

var o = new DeviceOptions();
for (int i = 0; i < args.Length; i++)
	switch (args[i]) {
		case "--large": o.Large = true; break;
		case "--data": o.DataDir = args[++i]; break;
		case "--push": o.PushType = args[++i]; break;
	}
using var server = ServiceServer.Start(o.DataDir == null ? null : Path.Combine(o.DataDir, "service.json"));
o.ServiceUrl = server.Url;
using var device = DeviceHost.Boot(o);
Console.WriteLine(device.Screen());
string line;
while ((line = Console.ReadLine()) != null) {
	line = line.Trim();
	var k = line.IndexOf(' ');
	var cmd = k < 0 ? line : line.Substring(0, k);
	var arg = k < 0 ? "" : line.Substring(k + 1).Trim();
	try {
		switch (cmd) {
			case "tap": device.Tap(arg); break;
			case "type":
				var j = arg.IndexOf(' ');
				device.Type(j < 0 ? arg : arg.Substring(0, j), j < 0 ? "" : arg.Substring(j + 1));
				break;
			case "menu": device.Menu(); break;
			case "back": device.Back(); break;
			case "push": device.Push(arg); break;
			case "notification": device.OpenNotification(); break;
			case "screen": device.Settle(); break;
			case "quit": return;
			case "": continue;
			default:
				Console.WriteLine("commands: tap TEXT | tap #id[:N] | type #id[:N] TEXT | menu | back | push TYPE | notification | screen | quit");
				continue;
		}
	} catch (InvalidOperationException e) {
		Console.WriteLine("! " + e.Message);
	}
	Console.WriteLine(device.Screen());
}
