using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CylanceApi
{
    public class CylanceApiClient : BearerWebApiClient
    {
        public CylanceApiClient(WebApiClientOptions options) :
            base(options)
        {
            // Three minutes for every request on this client, token requests included.
            HttpClient.Timeout = TimeSpan.FromMinutes(3);
        }

        public Task<HttpResponseMessage> GetDevicesAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // A null request body is serialized and sent as is.
            return GetDevicesAsync(null, cancelToken);
        }

        public async Task<HttpResponseMessage> GetDevicesAsync(GetDevicesRequest request, CancellationToken cancelToken = default(CancellationToken))
        {
            // Authenticating before each call sets the bearer header used by the POST below.
            await AuthenticateAsync(cancelToken);

            return await HttpClient.PostAsJsonAsync("v1/device/get", request, cancelToken);
        }

        public async Task<HttpResponseMessage> GetDeviceThreatsAsync(GetDeviceThreatsRequest request, CancellationToken cancelToken = default(CancellationToken))
        {
            await AuthenticateAsync(cancelToken);

            return await HttpClient.PostAsJsonAsync("v1/devicethreat/get", request, cancelToken);
        }

        public Task<HttpResponseMessage> GetThreatsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return GetThreatsAsync(null, cancelToken);
        }

        public async Task<HttpResponseMessage> GetThreatsAsync(GetThreatsRequest request, CancellationToken cancelToken = default(CancellationToken))
        {
            await AuthenticateAsync(cancelToken);

            return await HttpClient.PostAsJsonAsync("v1/threat/get", request, cancelToken);
        }

        public async Task<HttpResponseMessage> GetThreatDevicesAsync(GetThreatDevicesRequest request, CancellationToken cancelToken = default(CancellationToken))
        {
            await AuthenticateAsync(cancelToken);

            return await HttpClient.PostAsJsonAsync("v1/threatdevice/get", request, cancelToken);
        }

        /// <summary>
        /// Renews the shared token under a semaphore so that concurrent calls do not each request
        /// their own.
        /// </summary>
        protected override async Task AuthenticateAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // the authentication token should have been initialized as an empty object
            if (_authenticationToken == null)
            {
                throw new InvalidOperationException("The authentication token does not exist.");
            }

            // the authentication semaphore should have been initialized
            if (_tokenSemaphore == null)
            {
                throw new InvalidOperationException("The authentication token synchronization semaphore does not exist.");
            }

            // wait for exclusive use of the authentication semaphore
            if (!await _tokenSemaphore.WaitAsync(TimeSpan.FromSeconds(10), cancelToken)
                .ConfigureAwait(false))
            {
                throw new TimeoutException("Timed out after 10s entering authentication semaphore.");
            }

            try
            {
                // do we already have an authentication token?
                if (_authenticationToken.Issued != DateTime.MinValue && _authenticationToken.Expires != DateTime.MinValue)
                {
                    // if we have a current authentication token, request a fresh token just before
                    // the current token expires; this should help us avoid periodic bumps in api
                    // response time due to requesting a new authentication token on demand
                    if (_authenticationToken.Expires.AddMinutes(-1) <= DateTime.UtcNow)
                    {
                        // we have a token but it is about to expire; if we aren't able to fetch a new
                        // token that's okay, we'll try to fetch another next time
                        try
                        {
                            // A failure here is swallowed; the check below sees the same expired
                            // state and tries once more, this time throwing on failure.
                            await RequestTokenAsync(cancelToken);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }

                // if we don't have a valid authentication token, request one and fail if we can't obtain it
                if (_authenticationToken.Issued == DateTime.MinValue ||
                    _authenticationToken.Expires == DateTime.MinValue ||
                    _authenticationToken.Expires.AddMinutes(-1) <= DateTime.UtcNow)
                {
                    try
                    {
                        await RequestTokenAsync(cancelToken);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // Released before the header is set, so another caller may renew the token between
                // the release and the next line; both write the same shared field.
                _tokenSemaphore.Release();
            }

            // update the authentication header of the HttpClient with our 
            // current authentication token
            HttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue
                ("Bearer", _authenticationToken.AccessToken);
        }

        protected override async Task RequestTokenAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // The username and password go in the body; the token endpoint sees whatever bearer
            // header is currently set.
            var response = await HttpClient.PostAsJsonAsync("v1/token/get", new Login
                (_username, _password), cancelToken);

            // check for a nonexistent or invalid response
            if (response == null)
            {
                throw new System.Security.Authentication.AuthenticationException
                    ("Unable to request token; null response.");
            }

            if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
            {
                throw new Valrator.Libraries.CoreFramework.Exceptions.ServiceUnavailableException
                    ("Unable to request token; service unavailable.");
            }

            // This service reports bad credentials as 400, so that status is mapped to an
            // authentication failure rather than a generic error.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                throw new System.Security.Authentication.AuthenticationException
                    ("Unable to request token; invalid credentials.");
            }

            if (!response.IsSuccessStatusCode)
            {
                // The response body is included in the message to help diagnose the status.
                throw new System.Security.Authentication.AuthenticationException
                    ($"Unable to request token; unsuccessful response - {response.StatusCode}: {(response.Content != null ? await response.Content.ReadAsStringAsync() : "<null>")}.");
            }

            if (response.Content == null)
            {
                throw new System.Security.Authentication.AuthenticationException
                    ("Unable to request token; null response content.");
            }

            var tokenResult = await response.Content.ReadAsAsync<AuthenticationToken>();
            // An empty access token counts as failure, so UpdateToken only ever receives a usable
            // token.
            if (tokenResult == null || string.IsNullOrEmpty(tokenResult.AccessToken))
            {
                throw new System.Security.Authentication.AuthenticationException
                    ("Unable to request token; invalid token.");
            }

            // save the token for future requests thru the api
            UpdateToken(tokenResult);
        }
    }
}
