/*
 * Pings the sink API for one unit with GET api/ping/{unitKey}; the caller gets the raw response
 * and judges its status.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class PingApiClient : SinkApiClient
    {
        public PingApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> PingAsync(string unitKey, CancellationToken cancelToken = default)
        {
            return GetAsync(string.Format("api/ping/{0}", unitKey), cancelToken);
        }
    }
}
