using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Marks every API response as not to be cached, so a browser always asks again.
    /// </summary>
    public class WebApiCacheControlHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (response != null)
            {
                // No-store keeps the response out of caches, and no-cache with must-revalidate
                // forces a new request every time.
                response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
                response.Headers.Pragma.ParseAdd("no-cache");
                // Expires is a content header, so a response without content gets none.
                if (response.Content != null)
                    response.Content.Headers.Expires = DateTimeOffset.UtcNow;
            }
            return response;
        }
    }
}
