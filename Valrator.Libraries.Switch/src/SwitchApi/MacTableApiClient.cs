/*
 * Reads the switch's MAC address table from the diagnostics section with one GET. It returns the
 * response as is, leaving status checks and parsing to the caller.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public class MacTableApiClient : SwitchWebApiClient
    {
        public MacTableApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public MacTableApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetMacTableAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/diagnostics/macTable", cancelToken);
        }
    }
}
