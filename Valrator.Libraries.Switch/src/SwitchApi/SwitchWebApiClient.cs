/*
 * Shared base for the switch clients. Every constructor except the HttpClient one ends in a single
 * constructor that builds an HttpClient with per-URI credentials, custom certificate checking and
 * fixed default headers. Derived clients then just send relative requests through HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public abstract class SwitchWebApiClient : BasicWebApiClient
    {
        /// <summary>
        /// Defaults to Digest and the "switch" domain; for example, ("admin", "pw") becomes
        /// NetworkCredential("admin", "pw", "switch").
        /// </summary>
        public SwitchWebApiClient(Uri uri, string username, string password)
            : this(uri, "Digest", "switch", username, password)
        {
        }

        public SwitchWebApiClient(Uri uri, string type, string domain, string username, string password)
            : this(uri, type, new NetworkCredential(username, password, domain))
        {
        }

        public SwitchWebApiClient(Uri uri, NetworkCredential credentials)
            : this(uri, "Digest", credentials)
        {
        }

        public SwitchWebApiClient(Uri uri, string type, NetworkCredential credentials)
            : base(uri, type, credentials, null)
        {
            // The CredentialCache offers these credentials only for URIs under uri and only for
            // the given scheme.
            var handler = new WebRequestHandler
            {
                Credentials = new CredentialCache {{uri, type, credentials}}
            };

            // Accepts a certificate with no errors, or with only a name mismatch when its subject
            // starts with the expected CN prefix. Any other error, including a name mismatch
            // combined with other flags, is rejected.
            handler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    return true;
                }

                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    if (!certificate.Subject.StartsWith("CN=Valrator Software API"))
                        return false;

                    return true;
                }

                return false;
            };

            _httpClient = new HttpClient(handler, true) { BaseAddress = uri };
            // Turning off Expect: 100-continue and sending Connection: close means each request
            // goes out on a fresh connection.
            HttpClient.DefaultRequestHeaders.ExpectContinue = false;
            HttpClient.DefaultRequestHeaders.ConnectionClose = true;
        }

        public SwitchWebApiClient(HttpClient httpClient)
            : base(httpClient)
        { }
    }
}
