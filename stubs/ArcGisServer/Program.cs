// Stand-in for ArcGIS Server and Portal for ArcGIS: serves the REST requests of the configurers from a data folder.
using System;
using System.Threading;

namespace ArcGisServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ArcGisServer <data folder> <url such as http://127.0.0.1:5080>");
                return 2;
            }

            using (var server = StandInServer.Start(args[0], args[1]))
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine($"ArcGIS Server stand-in at {server.Url}/arcgis/rest/services, portal at {server.Url}/portal; Ctrl+C stops it.");
                stop.Wait();
            }

            return 0;
        }
    }
}
