using Ninject;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.WebApi;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Calls a web API through typed WebApiClient subclasses, which the kernel builds with the
    /// options as their "options" constructor argument. Derived services keep Options up to date
    /// from the app state and settings; a call made before Options is first set fails.
    /// </summary>
    public abstract class ApiClientServiceBase : FrameworkServiceBase, IApiClientServiceBase
    {
        protected readonly IKernel _kernel;
        protected readonly IAppStateService _appStateService;
        protected readonly ISettingsService _settingsService;

        /// <summary>
        /// volatile, so a reference set on one thread is seen by calls on other threads. Readers
        /// take one copy before use, so a swap during a call does not mix two option sets.
        /// </summary>
        private volatile WebApiClientOptions _options;

        protected ApiClientServiceBase(IKernel kernel, Logger logger, IAppStateService appStateService, ISettingsService settingsService)
            : base(logger)
        {
            _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        public WebApiClientOptions Options
        {
            get => _options;
            protected set
            {
                _logger.Log(LogLevel.Debug, $"{GetType().Name} options: {value}");
                _options = value;
            }
        }

        /// <summary>
        /// Options without credentials: each client built from them signs in on its own.
        /// </summary>
        protected WebApiClientOptions BuildWebApiClientOptions(Uri uri, string proxy)
        {
            // The proxy is used only when the text parses as an absolute URI. Null, empty or
            // relative text means no proxy.
            return new WebApiClientOptions
            {
                ApiUri = uri,
                WebProxy = Uri.TryCreate(proxy, UriKind.Absolute, out Uri _) ? new WebProxy(proxy) : null
            };
        }

        /// <summary>
        /// Options with credentials: the clients built from them (and from their copies) share one
        /// bearer token and the semaphore that guards it.
        /// </summary>
        protected WebApiClientOptions BuildWebApiClientOptions(Uri uri, string proxy, string username, string password)
        {
            var options = BuildWebApiClientOptions(uri, proxy);
            options.Username = username;
            options.Password = password;
            options.AuthenticationToken = new AuthenticationToken();
            // An initial and maximum count of one lets only one client at a time hold the token.
            options.TokenSemaphore = new SemaphoreSlim(1, 1);
            return options;
        }

        /// <summary>
        /// A copy of the current options, which the caller may change for one call.
        /// </summary>
        protected Task<WebApiClientOptions> GetWebApiClientOptionsAsync(CancellationToken cancelToken = default)
        {
            // Task.FromResult never looks at the token, so cancellation is checked here before any
            // work.
            cancelToken.ThrowIfCancellationRequested();
            // Options is read once into a local, so a concurrent set cannot turn it null between
            // the check and Clone.
            var options = Options ?? throw new InvalidOperationException($"{GetType().Name} is not ready: no API options yet.");
            return Task.FromResult(options.Clone());
        }

        #region CallApiAsync<TClient>

        /// <summary>
        /// The shorter overloads default options to a copy of Options and ensureSuccess to true.
        /// </summary>
        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, null, null, true, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, null, true, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, null, options, true, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, options, true, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, null, null, ensureSuccess, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, null, ensureSuccess, cancelToken);

        public Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, null, options, ensureSuccess, cancelToken);

        public async Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
        {
            // The void form runs through the TResult form with a delegate that always returns
            // true. That way the body is never parsed as a JSON bool, and the true is dropped.
            await CallApiAsync<TClient, bool>(api, async response =>
            {
                if (result != null)
                {
                    await result(response).ConfigureAwait(false);
                }
                return true;
            }, options, ensureSuccess, cancelToken).ConfigureAwait(false);
        }

        #endregion

        #region CallApiAsync<TClient, TResult>

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync<TClient, TResult>(api, null, null, true, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, null, true, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync<TClient, TResult>(api, null, options, true, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, options, true, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync<TClient, TResult>(api, null, null, ensureSuccess, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync(api, result, null, ensureSuccess, cancelToken);

        public Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiAsync<TClient, TResult>(api, null, options, ensureSuccess, cancelToken);

        /// <summary>
        /// Builds the client from the given options (else a copy of Options), runs the call and,
        /// when ensureSuccess is set, turns an error answer into an HttpRequestException. Without a
        /// result delegate the JSON body is read as TResult; an empty or unsuccessful answer gives
        /// default(TResult).
        /// </summary>
        public async Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
        {
            // api is checked before options are fetched, so a null api throws
            // ArgumentNullException even while Options is not set yet.
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // Options passed in are used as they are, not copied; only the fallback from Options
            // is a copy.
            options = options ?? await GetWebApiClientOptionsAsync(cancelToken).ConfigureAwait(false);
            // The client and the response are both disposed once the result delegate returns, so
            // the delegate must not keep the response or its content stream.
            using (var client = CreateClient<TClient>(options))
            using (var response = await SendAsync(client, api, ensureSuccess, cancelToken).ConfigureAwait(false))
            {
                if (result != null)
                {
                    // With ensureSuccess false the delegate also receives error responses and has
                    // to check the status itself.
                    return await result(response).ConfigureAwait(false);
                }

                return await ReadResultAsync<TResult>(response, cancelToken).ConfigureAwait(false);
            }
        }

        #endregion

        #region CallApiStreamAsync<TClient>

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, null, null, true, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<Stream>> result, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, result, null, true, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, null, options, true, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<Stream>> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, result, options, true, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, null, null, ensureSuccess, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<Stream>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, result, null, ensureSuccess, cancelToken);

        public Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
            => CallApiStreamAsync(api, null, options, ensureSuccess, cancelToken);

        /// <summary>
        /// Like CallApiAsync, but the body comes back as a stream that keeps the response and the
        /// client open until the caller disposes it. An empty or unsuccessful answer gives null.
        /// </summary>
        public async Task<Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<Stream>> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            options = options ?? await GetWebApiClientOptionsAsync(cancelToken).ConfigureAwait(false);
            // No using here. On success the OwnedStream takes over the response and the client; on
            // failure the catch block disposes them.
            var client = CreateClient<TClient>(options);
            HttpResponseMessage response = null;
            try
            {
                response = await SendAsync(client, api, ensureSuccess, cancelToken).ConfigureAwait(false);
                Stream stream = result != null
                    ? await result(response).ConfigureAwait(false)
                    : response.IsSuccessStatusCode && response.Content != null ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
                if (stream == null)
                {
                    response.Dispose();
                    client.Dispose();
                    return null;
                }

                // After the inner stream, the owners are disposed in this order: response first,
                // then client.
                return new OwnedStream(stream, response, client);
            }
            catch
            {
                // response is still null when SendAsync threw, so only the client is disposed
                // then.
                response?.Dispose();
                client.Dispose();
                throw;
            }
        }

        #endregion

        private TClient CreateClient<TClient>(WebApiClientOptions options) where TClient : WebApiClient
        {
            // The argument name must match the constructor parameter "options" of each client
            // type. Renaming either side breaks resolution.
            return _kernel.Get<TClient>(new Ninject.Parameters.ConstructorArgument("options", options));
        }

        private static async Task<HttpResponseMessage> SendAsync<TClient>(TClient client, Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken) where TClient : WebApiClient
        {
            // api(client) runs exactly once on either branch; only the awaiting differs.
            return ensureSuccess
                ? await client.EnsureSuccessResponse(api(client), cancelToken).ConfigureAwait(false)
                : await api(client).ConfigureAwait(false);
        }

        private static async Task<TResult> ReadResultAsync<TResult>(HttpResponseMessage response, CancellationToken cancelToken)
        {
            // An error status, a 204 or missing content gives default(TResult). For a value type
            // such as int that is 0, which cannot be told apart from a real 0 in the body.
            if (!response.IsSuccessStatusCode || response.Content == null || response.StatusCode == HttpStatusCode.NoContent)
            {
                return default;
            }

            return await response.Content.ReadAsAsync<TResult>(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A response body that disposes its response and client along with itself.
        /// </summary>
        private sealed class OwnedStream : Stream
        {
            private readonly Stream _inner;
            private readonly IDisposable[] _owners;

            public OwnedStream(Stream inner, params IDisposable[] owners)
            {
                _inner = inner;
                _owners = owners;
            }

            public override bool CanRead => _inner.CanRead;
            public override bool CanSeek => _inner.CanSeek;
            /// <summary>
            /// Read-only: Write and SetLength throw NotSupportedException.
            /// </summary>
            public override bool CanWrite => false;
            public override long Length => _inner.Length;
            public override long Position { get => _inner.Position; set => _inner.Position = value; }
            public override void Flush() => _inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            /// <summary>
            /// Forwarded so that async reads use the inner stream's own async path, not Stream's
            /// default built on Read.
            /// </summary>
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => _inner.ReadAsync(buffer, offset, count, cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                // On finalization (disposing false) the managed inner stream and the owners are
                // left alone.
                if (disposing)
                {
                    _inner.Dispose();
                    foreach (var owner in _owners)
                    {
                        owner.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
