// Runs the syslog (UDP and TLS) and SWIS stand-ins on 127.0.0.1 until Enter or end of input.
using System;

namespace SinkListeners
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: SinkListeners.exe SYSLOG_UDP_PORT SYSLOG_TLS_PORT SWIS_USER SWIS_PASSWORD [SWIS_PORT]");
                return 2;
            }
            using (var udp = new SyslogListener(int.Parse(args[0]), false))
            using (var tls = new SyslogListener(int.Parse(args[1]), true))
            using (var swis = new SwisServer(args.Length > 4 ? int.Parse(args[4]) : SwisServer.DefaultPort, args[2], args[3]))
            {
                Console.WriteLine($"Syslog UDP on 127.0.0.1:{udp.Port}, syslog TLS on 127.0.0.1:{tls.Port}, SWIS on https://127.0.0.1:{(args.Length > 4 ? args[4] : SwisServer.DefaultPort.ToString())}/");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
