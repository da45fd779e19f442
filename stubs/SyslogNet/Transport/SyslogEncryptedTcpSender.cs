// Stand-in for SyslogNet.Client's TLS sender (see ../SyslogMessage.cs): syslog over TLS (RFC 5425), the
// TCP sender's octet-counted frames inside an SslStream. The server certificate is checked against the
// host name and the machine's trust store unless ignoreCertificateErrors is set (self-signed servers).
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SyslogNet.Client.Transport
{
    public class SyslogEncryptedTcpSender : SyslogTcpSender
    {
        public SyslogEncryptedTcpSender(string hostname, int port, int timeout = Timeout.Infinite, bool ignoreCertificateErrors = false)
            : base(hostname, port, timeout)
        {
            var sslStream = new SslStream(Stream, false,
                (sender, certificate, chain, errors) => ignoreCertificateErrors || errors == SslPolicyErrors.None);
            Stream = sslStream;
            try
            {
                sslStream.AuthenticateAsClient(hostname, null, SslProtocols.Tls12, false);
            }
            catch
            {
                Dispose();
                throw;
            }
        }
    }
}
