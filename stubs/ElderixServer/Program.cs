// Stand-in for the cloud and sign-in service: the console program that runs the server.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Elderix
{
    /// <summary>
    /// mono ElderixServer.exe [prefix] [data folder] [quota bytes]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ElderixServerUrl"];
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "elderix-data");
            long quotaBytes = args.Length > 2 ? long.Parse(args[2]) : 10L * 1024 * 1024;

            var server = new ElderixServer(prefix, dataFolder, quotaBytes);
            server.Start();
            Console.WriteLine("Serving " + prefix + " from " + dataFolder + " (quota " + quotaBytes + " bytes); Enter stops.");

            // With stdin closed ReadLine returns null at once: then run until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
