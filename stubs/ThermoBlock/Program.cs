// Stand-in for the thermocycler's controller board (not the real device): a simulated heating
// block. It writes "temp0:<degrees>" lines to standard output and takes the program's commands on
// standard input; socat joins both to a pseudo-terminal that plays the serial port.
using System;
using System.Globalization;
using System.Threading;

namespace ThermoBlock
{
    static class Program
    {
        static readonly object sync = new object();
        static bool heater = false;
        static DateTime coolUntil = DateTime.MinValue;

        static void Main()
        {
            new Thread(ReadCommands) { IsBackground = true }.Start();

            double temperature = 25;
            int ticks = 0;
            while (true)
            {
                Thread.Sleep(100);
                lock (sync)
                {
                    int cooler = DateTime.Now < coolUntil ? 1 : 0;
                    temperature += 0.1 * (5 * (heater ? 1 : 0) - 0.02 * (temperature - 25) - 3 * cooler);
                }
                string degrees = temperature.ToString("F2", CultureInfo.InvariantCulture);
                Console.Out.Write("temp0:" + degrees + "\n");
                Console.Out.Flush();
                if (++ticks % 10 == 0) Console.Error.WriteLine("temperature " + degrees);
            }
        }

        static void ReadCommands()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                Console.Error.WriteLine("command " + line);
                lock (sync)
                {
                    if (line.StartsWith("heaton0")) heater = true;
                    else if (line.StartsWith("heatoff0")) heater = false;
                    else if (line.StartsWith("cool0")) coolUntil = DateTime.Now.AddMilliseconds(500);
                    else if (line.StartsWith("devicereset0")) { heater = false; coolUntil = DateTime.MinValue; }
                }
            }
        }
    }
}
