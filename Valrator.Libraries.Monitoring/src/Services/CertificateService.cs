/*
 * Reads the certificate a remote TLS server presents, and looks up, adds or removes certificates
 * in the local machine's trusted Root store. Each store operation opens a fresh X509Store and
 * closes it before returning.
 */
using Microsoft.Extensions.Logging;
using Valrator.Libraries.Core.Services;
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Valrator.Libraries.Monitoring.Services
{
    public class CertificateService : ServiceBase, ICertificateService
    {
		public CertificateService(ILogger<CertificateService> logger) : base(logger)
		{}

		public X509Certificate2? GetHttpsCertificate(string host)
		{
			// Uses the standard HTTPS port 443.
			return GetHttpsCertificate(host, 443);
		}
		public X509Certificate2? GetHttpsCertificate(string host, int port)
		{
			if (string.IsNullOrEmpty(host))
				throw new ArgumentNullException(nameof(host));
			if (port <= 0)
				throw new ArgumentOutOfRangeException(nameof(port));
			Logger.LogTrace("{method}: {host}, {port}", nameof(GetHttpsCertificate), host, port);

			X509Certificate2? cert = null;
			RemoteCertificateValidationCallback evaluator = (s, c, ch, err) => true;
			using (var client = new TcpClient(host, port))
			using (var ssl = new SslStream(client.GetStream(), false, evaluator))
			{
				ssl.AuthenticateAsClient(host);
				// Copies the peer certificate while the stream is open, so the result is still
				// usable after the connection is disposed.
				cert = new X509Certificate2(ssl.RemoteCertificate);
			}
			return cert;
		}

		public X509Certificate2? GetTrustedCertificate(string thumbprint)
		{
			if (string.IsNullOrEmpty(thumbprint))
				throw new ArgumentNullException(nameof(thumbprint));
			Logger.LogTrace("{method}: {thumbprint}", nameof(GetTrustedCertificate), thumbprint);

			X509Certificate2Collection? fcollection = null;
			using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadOnly);
				// Passing true for validOnly returns only certificates that pass chain validation,
				// so an expired or untrusted match yields null.
				fcollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
				store.Close();
			}
			// When several certificates match, only the first is returned.
			return fcollection.Count > 0 ? fcollection[0] : null;
		}

		public void AddTrustedCertificate(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));
			Logger.LogTrace("{method}: {certificate}", nameof(AddTrustedCertificate), certificate);

			using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
			{
				// Writing to the LocalMachine Root store requires ReadWrite access, which
				// typically needs elevated rights.
				store.Open(OpenFlags.ReadWrite);
				store.Add(certificate);
				store.Close();
			}
		}

		public void RemoveTrustedCertificate(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));
			Logger.LogTrace("{method}: {certificate}", nameof(RemoveTrustedCertificate), certificate);

			using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Remove(certificate);
				store.Close();
			}
		}
    }
}
