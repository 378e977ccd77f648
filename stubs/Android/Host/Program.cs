// The device of the Android stand-in as a program: dotnet run --project stubs/Android/Host -- <app assembly>
// starts the app, then runs the commands typed on standard input, one a line, and prints what each did.
using System;
using Android.Host;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/Android/Host -- <app assembly path>");
    return 2;
}

using (var device = Device.Start(args[0]))
{
    Console.Write(device.TakeOutput());
    Console.WriteLine("type commands (help lists them)");
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (Console.IsInputRedirected)
            Console.WriteLine("> " + line);
        if (line.Trim() == "quit")
            break;
        Console.Write(device.Run(line));
    }
}
return 0;
