// Stand-in for the game's HTTP server, written from what src/ calls: starts GameServerStandIn on
// 127.0.0.1:GAME_SERVER_PORT (default 8610) and serves until the process is killed.
namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8610;
            string env = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            if (!string.IsNullOrEmpty(env) && !int.TryParse(env, out port))
            {
                Console.Error.WriteLine("GAME_SERVER_PORT is not a number: " + env);
                Environment.Exit(2);
            }
            var server = GameServerStandIn.Start(port);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Stop();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
