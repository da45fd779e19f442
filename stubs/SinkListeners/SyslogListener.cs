// Stand-in for a syslog server: receives RFC 5424 messages on 127.0.0.1, over UDP (one message per
// datagram, RFC 5426) or over TLS (octet-counted frames "LEN SP MSG", RFC 5425), and keeps what it got.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SinkListeners
{
    /// <summary>One received syslog message: PRI split into facility and severity, and the header fields.</summary>
    public class SyslogEntry
    {
        public int Facility { get; set; }
        public int Severity { get; set; }
        public string HostName { get; set; }
        public string AppName { get; set; }
        public string Message { get; set; }

        private static readonly Regex rfc5424 = new Regex(@"^<(?<pri>\d{1,3})>1 (?<ts>\S+) (?<host>\S+) (?<app>\S+) (?<proc>\S+) (?<msgid>\S+) (?<sd>-|(\[.*?\])+)(?: (?<msg>.*))?$", RegexOptions.Singleline);

        public static SyslogEntry Parse(string text)
        {
            var match = rfc5424.Match(text);
            if (!match.Success)
                throw new FormatException("Not an RFC 5424 syslog message: " + text);
            int pri = int.Parse(match.Groups["pri"].Value);
            string msg = match.Groups["msg"].Value;
            // A message may start with a UTF-8 byte order mark (RFC 5424 section 6.4).
            return new SyslogEntry { Facility = pri / 8, Severity = pri % 8, HostName = match.Groups["host"].Value, AppName = match.Groups["app"].Value, Message = msg.TrimStart('\uFEFF') };
        }

        public override string ToString() => $"<{Facility}.{Severity}> {HostName} {AppName}: {Message}";
    }

    public sealed class SyslogListener : IDisposable
    {
        private readonly UdpClient udp;
        private readonly TcpListener tls;

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port), over TLS or UDP.</summary>
        public SyslogListener(int port, bool useTls)
        {
            if (useTls)
            {
                tls = new TcpListener(IPAddress.Loopback, port);
                tls.Start();
                Port = ((IPEndPoint)tls.LocalEndpoint).Port;
                Task.Run(AcceptLoop);
            }
            else
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Task.Run(ReceiveLoop);
            }
        }

        public int Port { get; }

        public BlockingCollection<SyslogEntry> Received { get; } = new BlockingCollection<SyslogEntry>();

        /// <summary>The next message received, or null after the timeout.</summary>
        public SyslogEntry Next(TimeSpan timeout) => Received.TryTake(out var entry, timeout) ? entry : null;

        private async Task ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    var datagram = await udp.ReceiveAsync().ConfigureAwait(false);
                    Add(Encoding.UTF8.GetString(datagram.Buffer));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private async Task AcceptLoop()
        {
            var certificate = StandInCertificate.Load();
            try
            {
                while (true)
                {
                    var client = await tls.AcceptTcpClientAsync().ConfigureAwait(false);
                    _ = Task.Run(() => ReadFrames(client, certificate));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private void ReadFrames(TcpClient client, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    while (true)
                    {
                        // MSG-LEN SP SYSLOG-MSG
                        var length = new StringBuilder();
                        int b;
                        while ((b = ssl.ReadByte()) != ' ')
                        {
                            if (b < 0)
                                return;
                            length.Append((char)b);
                        }
                        var frame = new byte[int.Parse(length.ToString())];
                        for (int read = 0; read < frame.Length;)
                        {
                            int n = ssl.Read(frame, read, frame.Length - read);
                            if (n <= 0)
                                return;
                            read += n;
                        }
                        Add(Encoding.UTF8.GetString(frame));
                    }
                }
                catch (IOException) { }
                catch (AuthenticationException) { }
            }
        }

        private void Add(string text)
        {
            var entry = SyslogEntry.Parse(text);
            Received.Add(entry);
            Console.WriteLine($"syslog :{Port} {entry}");
        }

        public void Dispose()
        {
            udp?.Close();
            tls?.Stop();
        }
    }
}
