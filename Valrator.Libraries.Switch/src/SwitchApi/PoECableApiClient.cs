/*
 * Fetches PoE cable data with one GET. The three constructors only pass credentials or a ready
 * HttpClient to SwitchWebApiClient, which sets up authentication and certificate checks.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{

    public class PoECableApiClient : SwitchWebApiClient
    {

        public PoECableApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public PoECableApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public PoECableApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetPoECableAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // Cancelling the token aborts the request and faults the returned task with a
            // cancellation exception.
            return HttpClient.GetAsync("api/poeCable", cancelToken);
        }
    }
}
