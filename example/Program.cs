// The start: this console is the device's screen and fingers. It launches the app, then takes one action a line:
// tap ID, select ID N, menu ID, dialog BUTTON, fix LAT LON, gps on|off.
// Flags: --offline, --gps-off, --no-network-provider, --location-refused, --data FOLDER (default device-data).
using System;
using System.Reflection;
using Android;

string data = "device-data";
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--offline": Device.Online = false; break;
        case "--gps-off": Device.GpsOn = false; break;
        case "--no-network-provider": Device.NetworkProvider = false; break;
        case "--location-refused": Device.Granted.Clear(); break;
        case "--data": data = args[++i]; break;
        default: Console.Error.WriteLine("unknown flag: " + args[i]); return 2;
    }
}
Device.Use(data);
Device.Launch(Assembly.Load("ZalvaBex"));
string line;
while (Device.Activities.Count > 0 && (line = Console.ReadLine()) != null)
{
    if (line.Trim() == "") continue;
    try
    {
        Device.Do(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
return 0;
