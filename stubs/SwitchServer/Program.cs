// Stand-in for the switch (see SwitchServer.csproj): runs the HTTP API and the bridge end until Enter or end of input.
using System;
using System.IO;

namespace SwitchServer
{
    public static class Program
    {
        /// <summary>SwitchServer HTTP_PORT [BRIDGE_PORT [STATE_FILE [URL]]]; the state file defaults to switch-state.json beside the program,
        /// the URL (e.g. https://127.0.0.1:8443/, as an endpoint switch) to http://127.0.0.1:HTTP_PORT/.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SwitchServer HTTP_PORT [BRIDGE_PORT [STATE_FILE [URL]]]");
                return 2;
            }
            int httpPort = int.Parse(args[0]);
            int bridgePort = args.Length > 1 ? int.Parse(args[1]) : 0;
            string stateFile = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "switch-state.json");

            string url = args.Length > 3 ? args[3] : null;

            using (var server = new SwitchStandIn(httpPort, bridgePort, stateFile, url))
            {
                server.Start();
                Console.WriteLine("switch stand-in: {0}api/ bridge udp 127.0.0.1:{1} state {2}", server.Url, server.BridgePort, stateFile);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
