// Stand-in for the Photon server, written from what src/ calls: starts it and waits.
// Port: env PHOTON_PORT (default 5055). Always on 127.0.0.1.
using System;
using System.Threading;

namespace PhotonStandIn
{
    public static class Program
    {
        public static void Main()
        {
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), out port)) port = 5055;
            var server = PhotonServer.Start(port);
            Console.WriteLine("Photon server stand-in on 127.0.0.1:" + server.Port);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            PhotonServer.Stop();
        }
    }
}
