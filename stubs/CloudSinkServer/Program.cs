// Stand-in server for the cloud and sink APIs (see CloudSinkServer.csproj): the console entry point.
using System;
using System.Threading;

namespace CloudSinkServer
{
    public static class Program
    {
        /// <summary>
        /// CloudSinkServer PORT [SINKPORT [SEEDFILE]]: serves until Ctrl+C or the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: CloudSinkServer PORT [SINKPORT [SEEDFILE]]");
                return 2;
            }
            var sinkPort = args.Length > 1 ? int.Parse(args[1]) : port + 1;

            using (var server = new StandInServer(port, sinkPort, args.Length > 2 ? args[2] : null))
            {
                server.Start();
                Console.WriteLine("cloud    " + server.CloudUri);
                Console.WriteLine("sink     " + server.SinkUri);
                Console.WriteLine("cylance  " + server.CylanceUri);
                Console.WriteLine("recaptcha " + server.RecaptchaUri);

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
