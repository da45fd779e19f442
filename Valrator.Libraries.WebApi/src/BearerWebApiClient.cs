using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// Client that sends a bearer token with each call. The token and the semaphore guarding it come
    /// from the options, so clients built from copies of one options object share one token. A
    /// token is requested with the options' username and password when there is none, and renewed
    /// a minute before it expires or when the server answers 401.
    /// </summary>
    public class BearerWebApiClient : WebApiClient
    {
        /// <summary>
        /// Token endpoint of the cloud and sink APIs, from the host root: an OAuth password grant
        /// (form fields grant_type=password, username, password) answered with an
        /// AuthenticationToken.
        /// </summary>
        public const string TokenPath = "/token";

        protected AuthenticationToken _authenticationToken;
        protected SemaphoreSlim _tokenSemaphore;
        protected string _username;
        protected string _password;

        public BearerWebApiClient(WebApiClientOptions options) : base(options)
        {
            // Options without a token or semaphore (a one-off client) get ones of their own.
            _authenticationToken = options.AuthenticationToken ?? new AuthenticationToken();
            _tokenSemaphore = options.TokenSemaphore ?? new SemaphoreSlim(1, 1);
            _username = options.Username;
            _password = options.Password;
        }

        protected Task<HttpResponseMessage> GetAsync(string path, CancellationToken cancelToken = default)
        {
            return SendAuthenticatedAsync(() => HttpClient.GetAsync(path, cancelToken), cancelToken);
        }

        /// <summary>
        /// Completes once the headers arrive, so the body can be read as a stream.
        /// </summary>
        protected Task<HttpResponseMessage> GetAsStreamAsync(string path, CancellationToken cancelToken = default)
        {
            return SendAuthenticatedAsync(() => HttpClient.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, cancelToken), cancelToken);
        }

        protected Task<HttpResponseMessage> PostAsJsonAsync<T>(string path, T value, CancellationToken cancelToken = default)
        {
            return SendAuthenticatedAsync(() => HttpClient.PostAsJsonAsync(path, value, cancelToken), cancelToken);
        }

        protected Task<HttpResponseMessage> PutAsJsonAsync<T>(string path, T value, CancellationToken cancelToken = default)
        {
            return SendAuthenticatedAsync(() => HttpClient.PutAsJsonAsync(path, value, cancelToken), cancelToken);
        }

        protected Task<HttpResponseMessage> DeleteAsync(string path, CancellationToken cancelToken = default)
        {
            return SendAuthenticatedAsync(() => HttpClient.DeleteAsync(path, cancelToken), cancelToken);
        }

        /// <summary>
        /// Logs out at the given path, then forgets the token, so the next call signs in again.
        /// </summary>
        public async Task<HttpResponseMessage> LogoutAsync(string path, CancellationToken cancelToken)
        {
            var response = await SendAuthenticatedAsync(() => HttpClient.PostAsync(path, null, cancelToken), cancelToken).ConfigureAwait(false);
            await ForgetTokenAsync(_authenticationToken.AccessToken, cancelToken).ConfigureAwait(false);
            HttpClient.DefaultRequestHeaders.Authorization = null;
            return response;
        }

        /// <summary>
        /// Makes sure the shared token is current, requesting one when there is none or it
        /// expires within a minute, and puts it in the Authorization header.
        /// </summary>
        protected virtual async Task AuthenticateAsync(CancellationToken cancelToken = default)
        {
            if (!await _tokenSemaphore.WaitAsync(TimeSpan.FromSeconds(10), cancelToken).ConfigureAwait(false))
                throw new TimeoutException("Timed out after 10s entering authentication semaphore.");

            try
            {
                if (string.IsNullOrEmpty(_authenticationToken.AccessToken) || _authenticationToken.Expires <= DateTime.UtcNow.AddMinutes(1))
                    await RequestTokenAsync(cancelToken).ConfigureAwait(false);
            }
            finally
            {
                _tokenSemaphore.Release();
            }

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _authenticationToken.AccessToken);
        }

        /// <summary>
        /// Requests a token from TokenPath. Bad credentials (400 or 401) raise an
        /// AuthenticationException saying "invalid credentials"; any other error answer raises the
        /// HttpRequestException of EnsureSuccessResponse.
        /// </summary>
        protected virtual async Task RequestTokenAsync(CancellationToken cancelToken = default)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", _username ?? string.Empty },
                { "password", _password ?? string.Empty }
            });

            var request = new HttpRequestMessage(HttpMethod.Post, TokenPath) { Content = form };
            using (var response = await HttpClient.SendAsync(request, cancelToken).ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new AuthenticationException("Unable to request token; invalid credentials.");

                await EnsureSuccessResponse(Task.FromResult(response), cancelToken).ConfigureAwait(false);

                var token = await response.Content.ReadAsAsync<AuthenticationToken>(cancelToken).ConfigureAwait(false);
                if (token == null || string.IsNullOrEmpty(token.AccessToken))
                    throw new AuthenticationException("Unable to request token; invalid token.");

                UpdateToken(token);
            }
        }

        /// <summary>
        /// Copies the new token into the shared token object, so every client sharing it uses it.
        /// </summary>
        protected void UpdateToken(AuthenticationToken token)
        {
            _authenticationToken.AccessToken = token.AccessToken;
            _authenticationToken.Issued = token.Issued;
            _authenticationToken.Expires = token.Expires;
        }

        private async Task<HttpResponseMessage> SendAuthenticatedAsync(Func<Task<HttpResponseMessage>> send, CancellationToken cancelToken)
        {
            await AuthenticateAsync(cancelToken).ConfigureAwait(false);
            var sentToken = _authenticationToken.AccessToken;

            var response = await send().ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            // The server no longer takes the token (revoked or expired early): get a new one and
            // send once more.
            response.Dispose();
            await ForgetTokenAsync(sentToken, cancelToken).ConfigureAwait(false);
            await AuthenticateAsync(cancelToken).ConfigureAwait(false);
            return await send().ConfigureAwait(false);
        }

        /// <summary>
        /// Empties the shared token unless another client has already replaced it.
        /// </summary>
        private async Task ForgetTokenAsync(string accessToken, CancellationToken cancelToken)
        {
            await _tokenSemaphore.WaitAsync(cancelToken).ConfigureAwait(false);
            try
            {
                if (_authenticationToken.AccessToken == accessToken)
                    UpdateToken(new AuthenticationToken());
            }
            finally
            {
                _tokenSemaphore.Release();
            }
        }
    }
}
