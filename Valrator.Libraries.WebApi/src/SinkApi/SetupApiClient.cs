/*
 * Reads setup information from the sink API with two GETs that take no unit key, api/setup and
 * api/setup/version; both responses come back unread.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class SetupApiClient : SinkApiClient
    {
        public SetupApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> GetSetupAsync(CancellationToken cancelToken = default)
        {
            return GetAsync("api/setup", cancelToken);
        }

        public Task<HttpResponseMessage> GetSetupVersionAsync(CancellationToken cancelToken = default)
        {
            return GetAsync("api/setup/version", cancelToken);
        }
    }
}
