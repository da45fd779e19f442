// Stand-in for SyslogNet.Client's TCP sender (see ../SyslogMessage.cs): each message framed by octet
// counting, "MSG-LEN SP SYSLOG-MSG" (RFC 6587 section 3.4.1, the framing RFC 5425 uses over TLS too).
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using SyslogNet.Client.Serialization;

namespace SyslogNet.Client.Transport
{
    public class SyslogTcpSender : IDisposable
    {
        private readonly TcpClient tcpClient;

        /// <summary>Connects to the syslog server; timeout (ms) bounds the connect and each send.</summary>
        public SyslogTcpSender(string hostname, int port, int timeout = Timeout.Infinite)
        {
            tcpClient = new TcpClient();
            try
            {
                if (!tcpClient.ConnectAsync(hostname, port).Wait(timeout))
                    throw new TimeoutException($"Connecting to the syslog server {hostname}:{port} timed out.");
            }
            catch (Exception e)
            {
                tcpClient.Close();
                if (e is AggregateException aggregate)
                    ExceptionDispatchInfo.Capture(aggregate.InnerException).Throw();
                throw;
            }
            tcpClient.SendTimeout = timeout == Timeout.Infinite ? 0 : timeout;
            Stream = tcpClient.GetStream();
        }

        /// <summary>The stream messages are written to; the TLS sender wraps it.</summary>
        protected Stream Stream { get; set; }

        public void Send(SyslogMessage message, SyslogRfc5424MessageSerializer serializer)
        {
            byte[] syslogMessage = serializer.Serialize(message);
            byte[] length = Encoding.ASCII.GetBytes(syslogMessage.Length + " ");
            Stream.Write(length, 0, length.Length);
            Stream.Write(syslogMessage, 0, syslogMessage.Length);
            Stream.Flush();
        }

        public void Dispose()
        {
            Stream?.Dispose();
            tcpClient.Close();
        }
    }
}
