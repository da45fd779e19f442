/*
 * Reads one unit's settings with GET api/settings/{unitKey}, returning the unread response so that
 * deserializing the body is left to the caller.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class SettingsApiClient : SinkApiClient
    {
        public SettingsApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> GetSettingsAsync(string unitKey, CancellationToken cancelToken = default)
        {
            return GetAsync(string.Format("api/settings/{0}", unitKey), cancelToken);
        }
    }
}
