using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// The JSON verb HttpClient lacks: DELETE with a JSON body.
    /// </summary>
    public static class HttpClientJsonExtensions
    {
        public static Task<HttpResponseMessage> DeleteAsJsonAsync<T>(this HttpClient client, string requestUri, T value, CancellationToken cancelToken = default)
        {
            // The body is serialised by a JsonMediaTypeFormatter with its default settings, not by
            // the client's own formatters.
            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri)
            {
                Content = new ObjectContent<T>(value, new JsonMediaTypeFormatter())
            };
            return client.SendAsync(request, cancelToken);
        }
    }
}
