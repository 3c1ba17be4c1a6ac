// Runs the camera stand-in (a stand-in for a network camera, see CameraStandIn.cs) alone, until Enter is pressed.
using System;

namespace Selnevel.Stubs
{
    /// <summary>
    /// Reads positional arguments (data folder, then optional port, user, password, discovery
    /// port); with none, prints usage and returns 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: CameraStandIn <data folder> [port, 0 = any free] [user, default root] [password, default camera] [WS-Discovery UDP port, 0 = any free; absent: no answer to the camera search]");
                return 1;
            }
            using (var camera = new CameraStandIn(args[0], args.Length > 2 ? args[2] : "root", args.Length > 3 ? args[3] : "camera"))
            {
                camera.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
                Console.WriteLine("Camera stand-in at http://" + camera.HostName + "/, data " + camera.DataFolder + "; Enter stops it.");
                if (args.Length > 4)
                {
                    camera.StartDiscovery(int.Parse(args[4]));
                    Console.WriteLine("It answers WS-Discovery Probes at 127.0.0.1:" + camera.DiscoveryPort + ".");
                }
                Console.ReadLine();
            }
            return 0;
        }
    }
}
