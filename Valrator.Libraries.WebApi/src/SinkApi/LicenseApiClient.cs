/*
 * Reads one unit's license with GET api/license/{unitKey}; deriving straight from
 * BearerWebApiClient, it lacks the sink client's logout and version calls.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class LicenseApiClient : BearerWebApiClient
    {
        public LicenseApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> GetLicenseAsync(string unitKey, CancellationToken cancelToken = default)
        {
            return GetAsync(string.Format("api/license/{0}", unitKey), cancelToken);
        }
    }
}
