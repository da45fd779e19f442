// Stand-in for the MPRO switch console (see MproSwitch.csproj): serves the console until Enter or end of input.
using System;
using System.IO;

namespace MproSwitch
{
    public static class Program
    {
        /// <summary>MproSwitch PORT [STATE_FILE]; the state file defaults to mpro-switch-state.json beside the program.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MproSwitch PORT [STATE_FILE]");
                return 2;
            }
            string stateFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mpro-switch-state.json");
            using (var console = new MproSwitchConsoleStandIn(int.Parse(args[0]), stateFile))
            {
                console.Start();
                Console.WriteLine("MPRO switch console stand-in: tcp 127.0.0.1:{0} state {1}", console.Port, stateFile);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
