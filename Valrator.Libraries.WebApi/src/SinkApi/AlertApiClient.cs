/*
 * Sends an alert for a unit by PUT of the Alert as JSON to api/alert/{unitKey}; it derives
 * straight from BearerWebApiClient rather than SinkApiClient.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class AlertApiClient : BearerWebApiClient
    {
        public AlertApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> CreateAlertAsync(string unitKey, Alert alert, CancellationToken cancelToken = default)
        {
            return PutAsJsonAsync(string.Format("api/alert/{0}", unitKey), alert, cancelToken);
        }
    }
}
