// The phone's program: see Phone.cs. Usage:
//   Device --data-dir DIR [--setting KEY=VALUE]...
// then one command a line on standard input: screen, tap ID [N], check ID [N], type ID TEXT,
// menu TITLE, back, wait MS, start ACTIVITY [JSON]. Each command's output ends with a line ">".
using System;
using System.Collections.Generic;
using System.Threading;
using Android;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = null;
            var settings = new List<string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data-dir")
                    dataDir = args[i + 1];
                else if (args[i] == "--setting")
                    settings.Add(args[i + 1]);
            }
            if (dataDir == null)
            {
                Console.Error.WriteLine("Usage: Device --data-dir DIR [--setting KEY=VALUE]...");
                return 2;
            }

            Host.Report = Console.WriteLine;
            Host.OnCrash = e =>
            {
                Console.WriteLine("FATAL EXCEPTION: " + e);
                Environment.Exit(1);
            };
            Phone.Boot(dataDir, settings);
            Phone.Launch();
            new Thread(ReadCommands) { IsBackground = true }.Start();
            Phone.Run();
            return 0;
        }

        private static void ReadCommands()
        {
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                try
                {
                    var output = Phone.Execute(command);
                    if (output.Length > 0)
                        Console.WriteLine(output);
                }
                catch (CommandException e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                catch (Exception e)
                {
                    Host.Crash(e);
                }
                Console.WriteLine(">");
            }
            Environment.Exit(0);
        }
    }
}
