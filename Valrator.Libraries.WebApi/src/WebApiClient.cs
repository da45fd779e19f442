using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Base of every API client: an HttpClient set up from the options (base address, proxy,
    /// server certificate check), and the check that turns an error answer into an exception
    /// carrying the server's error text.
    /// </summary>
    public class WebApiClient : IDisposable
    {
        protected HttpClient _httpClient;

        /// <summary>
        /// False for an HttpClient handed in by the caller, which outlives this client.
        /// </summary>
        private readonly bool _disposeHttpClient;

        public HttpClient HttpClient => _httpClient;

        public WebApiClient(WebApiClientOptions options)
        {
            if (options.HttpClient != null)
            {
                _httpClient = options.HttpClient;
                return;
            }

            var handler = new HttpClientHandler();
            if (options.CertificateValidator != null)
                handler.ServerCertificateCustomValidationCallback = options.CertificateValidator;

            _httpClient = CreateHttpClient(handler, options.ApiUri, options.WebProxy);
            _disposeHttpClient = true;
        }

        public WebApiClient(Uri apiUri, WebProxy webProxy)
            : this(new WebApiClientOptions { ApiUri = apiUri, WebProxy = webProxy })
        {
        }

        protected WebApiClient(HttpClient httpClient, bool disposeHttpClient)
        {
            _httpClient = httpClient;
            _disposeHttpClient = disposeHttpClient;
        }

        protected static HttpClient CreateHttpClient(HttpClientHandler handler, Uri apiUri, WebProxy webProxy)
        {
            // Only the given proxy is used, never the machine's default one.
            handler.UseProxy = webProxy != null;
            handler.Proxy = webProxy;
            var httpClient = new HttpClient(handler, true) { BaseAddress = apiUri };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        /// <summary>
        /// Awaits the call and returns its response when the status is a success; otherwise
        /// disposes the response and throws an HttpRequestException whose message holds the
        /// status and the server's error text (the "Message" of a Web API error body, else the
        /// body itself).
        /// </summary>
        public async Task<HttpResponseMessage> EnsureSuccessResponse(Task<HttpResponseMessage> call, CancellationToken cancelToken = default)
        {
            var response = await call.ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return response;

            using (response)
            {
                var error = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    error = (string)JObject.Parse(error)["Message"] ?? error;
                }
                catch (Exception)
                {
                    // not a JSON object: the body is the error text
                }

                throw new HttpRequestException(string.Format("Response status code does not indicate success: {0} ({1}). {2}",
                    (int)response.StatusCode, response.ReasonPhrase, error));
            }
        }

        public virtual void Dispose()
        {
            if (_disposeHttpClient)
                _httpClient?.Dispose();
        }
    }
}
