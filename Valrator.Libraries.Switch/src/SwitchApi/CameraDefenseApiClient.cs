/*
 * Read-only client for the switch's camera defense feature. One GET returns the feature's current
 * state and another returns the recorded whitelist violations, each as an unparsed response from
 * the shared HttpClient.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{

    public class CameraDefenseApiClient : SwitchWebApiClient
    {

        public CameraDefenseApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public CameraDefenseApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public CameraDefenseApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetCameraDefenseAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/cameraDefense", cancelToken);
        }

        public Task<HttpResponseMessage> GetWhitelistViolationsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // This is a separate top-level route, not a child of api/cameraDefense, so changing
            // one path does not move the other.
            return HttpClient.GetAsync("api/cameraDefenseViolations", cancelToken);
        }
    }
}
