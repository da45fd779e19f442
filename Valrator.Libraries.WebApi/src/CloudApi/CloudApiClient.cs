#region Using Directives

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    /// <summary>
    /// Base for the cloud-api clients, holding the calls that are not tied to one resource.
    /// </summary>
    public class CloudApiClient : BearerWebApiClient
    {
        public CloudApiClient(WebApiClientOptions options) : base(options) { }

        /// <summary>
        /// Logs the user out of their web session in cloud-api.
        /// </summary>
        public Task<HttpResponseMessage> LogoutAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // Unlike the account routes, these paths begin with "/".
            return this.LogoutAsync("/api/users/logout", cancelToken);
        }

        /// <summary>
        /// Returns version and build information about cloud-api
        /// </summary>
        public Task<HttpResponseMessage> GetVersionAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return this.GetAsync("/api/version", cancelToken);
        }
    }
}
