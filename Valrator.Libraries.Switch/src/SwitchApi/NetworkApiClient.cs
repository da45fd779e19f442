/*
 * Reads the switch's network settings and writes two parts of them, the general configuration and
 * DHCP, each under its own sub-route of api/network. The model objects are serialized whole as the
 * PUT body, so their JSON shape is set by the Configuration and Dhcp types, not here.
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
    public class NetworkApiClient : SwitchWebApiClient
    {

        public NetworkApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public NetworkApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public NetworkApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetNetworkAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/network", cancelToken);
        }

        public Task<HttpResponseMessage> SetConfigurationAsync(Configuration configuration, CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.PutAsJsonAsync("api/network/configuration", configuration, cancelToken);
        }

        public Task<HttpResponseMessage> SetDhcpAsync(Dhcp dhcp, CancellationToken cancelToken = default(CancellationToken))
        {
            // As with SetConfigurationAsync, the task completes when the response arrives; a
            // non-success status does not throw.
            return HttpClient.PutAsJsonAsync("api/network/dhcp", dhcp, cancelToken);
        }
    }
}
