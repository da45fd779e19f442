using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    /// Entry point of a program whose work is one component of type T. Under the service control
    /// manager (or mono-service) it runs as the service serviceName. When allowConsole is true and
    /// the program runs interactively or with the argument "-console", it runs in the console
    /// instead: the component starts at once and stops on Ctrl+C, SIGINT, SIGTERM or process exit.
    /// The host is the ServiceBaseEx&lt;T&gt; subclass that T's assembly defines, if any.
    /// </summary>
    public static class ServiceBootstrapper
    {
        public const string ConsoleArgument = "-console";

        public static void Run<T>(string serviceName, bool allowConsole)
            where T : IValratorComponent, new()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var host = (ServiceBaseEx<T>)Activator.CreateInstance(typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(ServiceBaseEx<T>))) ?? typeof(ServiceBaseEx<T>));
            host.ServiceName = serviceName;

            if (allowConsole && (Environment.UserInteractive || args.Contains(ConsoleArgument, StringComparer.OrdinalIgnoreCase)))
            {
                RunConsole(host, args);
            }
            else
            {
                ServiceBase.Run(host);
            }
        }

        private static void RunConsole<T>(ServiceBaseEx<T> host, string[] args)
            where T : IValratorComponent, new()
        {
            var stopRequested = new ManualResetEventSlim();
            var stopped = new ManualResetEventSlim();

            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                stopRequested.Set();
                stopped.Wait();
            };
            WaitForUnixSignals(stopRequested);

            try
            {
                host.StartInConsole(args);
                stopRequested.Wait();
                host.StopInConsole();
            }
            finally
            {
                stopped.Set();
            }
        }

        /// <summary>
        /// Mono raises neither CancelKeyPress nor ProcessExit for SIGINT/SIGTERM sent to a process
        /// without a terminal; there, Mono.Posix's UnixSignal (shipped with Mono, loaded by name)
        /// waits for them on a background thread.
        /// </summary>
        private static void WaitForUnixSignals(ManualResetEventSlim stopRequested)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }

            var posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            var signumType = posix.GetType("Mono.Unix.Native.Signum", true);
            var unixSignalType = posix.GetType("Mono.Unix.UnixSignal", true);
            var signals = Array.CreateInstance(unixSignalType, 2);
            signals.SetValue(Activator.CreateInstance(unixSignalType, Enum.Parse(signumType, "SIGINT")), 0);
            signals.SetValue(Activator.CreateInstance(unixSignalType, Enum.Parse(signumType, "SIGTERM")), 1);
            var waitAny = unixSignalType.GetMethod("WaitAny", new[] { signals.GetType() });

            new Thread(() =>
            {
                waitAny.Invoke(null, new object[] { signals });
                stopRequested.Set();
            })
            { IsBackground = true, Name = "UnixSignals" }.Start();
        }
    }
}
