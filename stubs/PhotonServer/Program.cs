// Stand-in for the Photon game server's start: listens on PHOTON_HOST:PHOTON_PORT until killed.
using System;
using System.Net;
using System.Threading;

namespace PhotonServer
{
    public static class Program
    {
        public static void Main()
        {
            var host = Environment.GetEnvironmentVariable("PHOTON_HOST") ?? "127.0.0.1";
            var port = int.Parse(Environment.GetEnvironmentVariable("PHOTON_PORT") ?? "5055");
            var server = new Server(IPAddress.Parse(host), port);
            Console.WriteLine("PhotonServer listening on " + host + ":" + server.Start());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
