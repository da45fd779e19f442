/*
 * Fetches the switch's HTTPS settings with a single GET. It is only a thin route wrapper over the
 * HttpClient that SwitchWebApiClient builds and configures.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public class HttpsApiClient : SwitchWebApiClient
    {
        public HttpsApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public HttpsApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public HttpsApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetHttpsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // GetAsync does not throw on error statuses, so a 401 or 404 comes back as an ordinary
            // response.
            return HttpClient.GetAsync("api/https", cancelToken);
        }
    }
}
