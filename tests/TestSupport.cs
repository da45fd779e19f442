using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CloudSinkServer;
using Xunit;

namespace Valrator.Tests
{
    /// <summary>Helpers the test files share (call them through "using static Valrator.Tests.TestSupport").</summary>
    internal static class TestSupport
    {
        /// <summary>A loopback TCP port that was free when asked.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A settings or state file of the agent: beside the test assembly, where the program keeps them.</summary>
        public static string AgentFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        public static void DeleteAgentFiles(IEnumerable<string> names)
        {
            foreach (var name in names) File.Delete(AgentFile(name));
        }

        public static string RepositoryRoot([CallerFilePath] string testFile = null) => Path.GetDirectoryName(Path.GetDirectoryName(testFile));

        /// <summary>The self-signed certificate Mono's HttpListener serves https on port with, made as run.sh makes it.</summary>
        public static void MakeCertificate(int port, string name = "")
        {
            using (var process = Process.Start(new ProcessStartInfo("sh", $"\"{Path.Combine(RepositoryRoot(), "https-cert.sh")}\" {port} {name}") { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>The cloud/sink stand-in, started on two free loopback ports; a null seedFile takes its default seed.</summary>
        public static StandInServer StartCloudSink(string seedFile = null)
        {
            var server = new StandInServer(FreePort(), FreePort(), seedFile);
            server.Start();
            return server;
        }
    }
}
