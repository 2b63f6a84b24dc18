// SQL Server stand-in (not SQL Server): runs the start scripts, then listens on loopback until killed.
// Usage: mono SqlServer.exe --port N --data DIR script1.sql script2.sql ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Parses --port and --data, treats other arguments as scripts run in order, exits with 1 on
    /// the first failing script, otherwise serves TDS and sleeps forever.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string dataDirectory = "data";
            var scripts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataDirectory = args[++i];
                }
                else
                {
                    scripts.Add(args[i]);
                }
            }
            var engine = new Engine(dataDirectory);
            foreach (string path in scripts)
            {
                try
                {
                    engine.RunScript(File.ReadAllText(path));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(path + ": " + e.Message);
                    engine.Dispose();
                    return 1;
                }
            }
            var server = new TdsServer(engine, port);
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port.ToString(CultureInfo.InvariantCulture));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
