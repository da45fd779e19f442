/*
 * Service contract for reading the certificate a host presents over HTTPS, optionally on a given
 * port, and for looking up, adding and removing trusted certificates, with lookup done by
 * thumbprint.
 */
using System.Security.Cryptography.X509Certificates;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ICertificateService : IServiceBase
	{
		X509Certificate2 GetHttpsCertificate(string host);
		X509Certificate2 GetHttpsCertificate(string host, int port);
		X509Certificate2 GetTrustedCertificate(string thumbprint);
		void AddTrustedCertificate(X509Certificate2 certificate);
		void RemoveTrustedCertificate(X509Certificate2 certificate);
	}
}
