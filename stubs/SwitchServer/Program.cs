// Stand-in for the switch (see SwitchServer.csproj): runs the HTTP API and the bridge end until Enter or end of input.
using System;
using System.IO;

namespace SwitchServer
{
    public static class Program
    {
        /// <summary>SwitchServer HTTP_PORT [BRIDGE_PORT [STATE_FILE]]; the state file defaults to switch-state.json beside the program.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SwitchServer HTTP_PORT [BRIDGE_PORT [STATE_FILE]]");
                return 2;
            }
            int httpPort = int.Parse(args[0]);
            int bridgePort = args.Length > 1 ? int.Parse(args[1]) : 0;
            string stateFile = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "switch-state.json");

            using (var server = new SwitchStandIn(httpPort, bridgePort, stateFile))
            {
                server.Start();
                Console.WriteLine("switch stand-in: http://127.0.0.1:{0}/api/ bridge udp 127.0.0.1:{1} state {2}", httpPort, server.BridgePort, stateFile);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
