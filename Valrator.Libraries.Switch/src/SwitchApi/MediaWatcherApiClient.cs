/*
 * Reads and toggles the switch's media watcher setting. Reading returns the raw response; writing
 * sends only the enable flag, taken from a MediaWatcher model object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{
    public class MediaWatcherApiClient : SwitchWebApiClient
    {

        public MediaWatcherApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public MediaWatcherApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public MediaWatcherApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetMediaWatcherAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return HttpClient.GetAsync("api/mediaWatcher", cancelToken);
        }

        public Task<HttpResponseMessage> SetMediaWatcherAsync(MediaWatcher mediaWatcher, CancellationToken cancelToken = default(CancellationToken))
        {
            // Only the flag is copied, so the body is exactly {"enableMediaWatcher": true} or
            // false, whatever else the model carries. A null mediaWatcher throws
            // NullReferenceException here, before any request is made.
            var dictionary = new Dictionary<string, bool>
            {
                { "enableMediaWatcher", mediaWatcher.EnableMediaWatcher }
            };
            return HttpClient.PutAsJsonAsync("api/mediaWatcher", dictionary, cancelToken);
        }
    }
}
