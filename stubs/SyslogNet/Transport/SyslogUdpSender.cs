// Stand-in for SyslogNet.Client's UDP sender (see ../SyslogMessage.cs): one message per datagram (RFC 5426).
using System;
using System.Net.Sockets;
using SyslogNet.Client.Serialization;

namespace SyslogNet.Client.Transport
{
    public class SyslogUdpSender : IDisposable
    {
        private readonly UdpClient udpClient;

        public SyslogUdpSender(string hostname, int port)
        {
            udpClient = new UdpClient();
            udpClient.Connect(hostname, port);
        }

        public void Send(SyslogMessage message, SyslogRfc5424MessageSerializer serializer)
        {
            byte[] datagram = serializer.Serialize(message);
            udpClient.Send(datagram, datagram.Length);
        }

        public void Dispose()
        {
            udpClient.Close();
        }
    }
}
