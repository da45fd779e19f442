/*
 * Reads the switch overview and changes the status of a single port. The read is a plain GET. The
 * write serializes a whole Port model as the PUT body, so which port changes, and how, depends
 * entirely on that model's contents.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public class OverviewApiClient : SwitchWebApiClient
    {

        public OverviewApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public OverviewApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public OverviewApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetOverviewAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/overview", cancelToken);
        }

        public Task<HttpResponseMessage> SetPortStatusAsync(Port port, CancellationToken cancelToken = default(CancellationToken))
        {
            // The response is returned unchecked, so a rejected change still completes normally.
            return HttpClient.PutAsJsonAsync("api/overview/port", port, cancelToken);
        }
    }
}
