using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Integration
{
    /// <summary>
    /// A small client of the SolarWinds Information Service (SWIS) REST API: SWQL queries, verb
    /// invocations and deletes of entities by their swis:// URI, over HTTPS with Basic
    /// authentication.
    /// </summary>
    public class SwisClient
    {
        /// <summary>
        /// The SWIS REST endpoint on the server (JSON, port 17778).
        /// </summary>
        private const string BaseAddressFormat = "https://{0}:17778/SolarWinds/InformationService/v3/Json/";

        private readonly Uri baseAddress;
        private readonly AuthenticationHeaderValue authorization;

        public SwisClient(string hostname, string username, string password)
        {
            baseAddress = new Uri(string.Format(BaseAddressFormat, hostname));
            authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}")));
        }

        /// <summary>
        /// Runs a SWQL query; the answer holds the rows in "results".
        /// </summary>
        public Task<JToken> QueryAsync(string query)
        {
            return SendAsync(HttpMethod.Get, "Query?query=" + Uri.EscapeDataString(query), null);
        }

        /// <summary>
        /// Invokes a verb of an entity with the arguments in order and returns its result.
        /// </summary>
        public Task<JToken> InvokeAsync(string entity, string verb, params object[] args)
        {
            return SendAsync(HttpMethod.Post, $"Invoke/{entity}/{verb}", JsonConvert.SerializeObject(args));
        }

        /// <summary>
        /// Deletes one entity by its swis:// URI.
        /// </summary>
        public Task DeleteAsync(string swisUri)
        {
            return SendAsync(HttpMethod.Delete, swisUri, null);
        }

        /// <summary>
        /// Deletes several entities in one request.
        /// </summary>
        public Task DeleteAsync(IEnumerable<string> swisUris)
        {
            return SendAsync(HttpMethod.Post, "BulkDelete", JsonConvert.SerializeObject(new { uris = swisUris.ToArray() }));
        }

        private async Task<JToken> SendAsync(HttpMethod method, string relativeUri, string jsonBody)
        {
            // SWIS servers answer with their own self-signed certificate, so it is accepted as is.
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true };
            using (var client = new HttpClient(handler))
            using (var request = new HttpRequestMessage(method, new Uri(baseAddress.AbsoluteUri + relativeUri)))
            {
                request.Headers.Authorization = authorization;
                if (jsonBody != null)
                    request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"SWIS request {method} {relativeUri} failed: {(int)response.StatusCode} {response.ReasonPhrase} {text}");
                    return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
                }
            }
        }
    }
}
