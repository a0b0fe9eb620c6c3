// The device program: starts the app and reads a person's commands from standard input, one a line.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Console.WriteLine("  app crashed: " + e.ExceptionObject);
            var device = new Device(Console.Out);
            Console.WriteLine("device: commands: " + Device.Commands);
            device.Start();
            device.Run("");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                device.Run(line);
            }
            return 0;
        }
    }
}
