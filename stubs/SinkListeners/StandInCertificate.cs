// The self-signed localhost certificate the stand-ins serve TLS with (standin.pfx, embedded).
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SinkListeners
{
    public static class StandInCertificate
    {
        public static X509Certificate2 Load()
        {
            using (var stream = typeof(StandInCertificate).Assembly.GetManifestResourceStream("standin.pfx"))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new X509Certificate2(memory.ToArray(), "standin");
            }
        }
    }
}
