/*
 * Reads the LLDP neighbor table from the diagnostics section. It is built either from a URI plus
 * username and password, which the base turns into Digest credentials for the "switch" domain, or
 * from an existing HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{

    public class LldpNeighborsApiClient : SwitchWebApiClient
    {

        public LldpNeighborsApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public LldpNeighborsApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetLldpNeighborsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/diagnostics/lldpNeighbors", cancelToken);
        }
    }
}
