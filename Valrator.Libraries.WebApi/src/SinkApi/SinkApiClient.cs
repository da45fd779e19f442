/*
 * Common base for the unit-keyed sink clients: it adds a logout, passed to the inherited
 * LogoutAsync overload with the unit logout path, and a version query.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class SinkApiClient : BearerWebApiClient
    {
        public SinkApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> LogoutAsync(CancellationToken cancelToken = default)
        {
            return LogoutAsync("/api/unit/logout", cancelToken);
        }

        /// <summary>
        /// Does not require auth
        /// </summary>
        public Task<HttpResponseMessage> GetVersionAsync(CancellationToken cancelToken = default)
        {
            // base.GetAsync binds to the inherited implementation, so a GetAsync override in a
            // subclass would not change this request.
            return base.GetAsync("/api/version", cancelToken);
        }
    }
}
