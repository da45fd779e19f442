using System;
using System.Net;
using System.Net.Http;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Client that signs in with the given credentials under one HTTP authentication scheme
    /// ("Basic", "NTLM", "Digest"), answered when the server challenges.
    /// </summary>
    public class BasicWebApiClient : WebApiClient
    {
        public BasicWebApiClient(Uri apiUri, string authenticationScheme, NetworkCredential credentials, WebProxy webProxy = null)
            : base(CreateHttpClient(new HttpClientHandler
            {
                Credentials = new CredentialCache { { apiUri, authenticationScheme, credentials } }
            }, apiUri, webProxy), true)
        {
        }

        /// <summary>
        /// Uses an HttpClient the caller set up and keeps; it is not disposed with this client.
        /// </summary>
        public BasicWebApiClient(HttpClient httpClient)
            : base(httpClient, false)
        {
        }
    }
}
