// Starts the app on the Android stand-in and reads one input a line from standard input, printing
// the screen after each. At the end of the input the activity pauses and is destroyed.
using System;
using System.Reflection;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            var device = new Device(Assembly.Load("BraneRix.Android"));
            Console.Write(device.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                    Console.Write(device.Input(line));
                }
            }

            device.Stop();
        }
    }
}
