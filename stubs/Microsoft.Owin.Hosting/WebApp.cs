// Stand-in for Microsoft.Owin.Hosting.WebApp (Katana, not served here) with the HttpListener server that
// Microsoft.Owin.Host.HttpListener provides. Start creates the listener for the URL, puts it in
// app.Properties["System.Net.HttpListener"] before the startup action runs (so Startup can set its authentication),
// builds the pipeline, starts listening and runs every request through the pipeline. Dispose stops the listener.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.Builder;
using Owin;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Serves url (e.g. "https://+:18128/"; "+" and "*" mean every address) with the app startup builds.</summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var prefix = url.EndsWith("/") ? url : url + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try
            {
                var app = new AppBuilder();
                app.Properties["System.Net.HttpListener"] = listener;
                startup(app);
                var appFunc = (AppFunc)app.Build(typeof(AppFunc));
                var pathBase = new Uri(prefix.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath.TrimEnd('/');
                var server = new ListenerServer(listener, appFunc, pathBase);
                listener.Start();
                server.AcceptLoop();
                return server;
            }
            catch
            {
                listener.Close();
                throw;
            }
        }
    }

    internal sealed class ListenerServer : IDisposable
    {
        private readonly HttpListener _listener;
        private readonly AppFunc _app;
        private readonly string _pathBase;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public ListenerServer(HttpListener listener, AppFunc app, string pathBase)
        {
            _listener = listener;
            _app = app;
            _pathBase = pathBase;
        }

        public async void AcceptLoop()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping.IsCancellationRequested || !_listener.IsListening)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("HttpListener accept failed: " + ex.Message);
                    continue;
                }
                var _ = Task.Run(() => ProcessAsync(context));
            }
        }

        private async Task ProcessAsync(HttpListenerContext listenerContext)
        {
            var request = listenerContext.Request;
            var response = listenerContext.Response;
            // Windows sign-in where the listener offers NTLM, as HttpListener does it on Windows (Mono lets NTLM
            // requests through anonymous): the handshake is answered, and any user is let in without a check.
            var user = listenerContext.User;
            var offersNtlm = ((_listener.AuthenticationSchemeSelectorDelegate?.Invoke(request) ?? _listener.AuthenticationSchemes) & AuthenticationSchemes.Ntlm) != 0;
            var ntlm = offersNtlm ? NtlmMessage(request.Headers["Authorization"]) : null;
            // The handshake goes on over this connection, which the client keeps only when its whole request was read
            // before the answer: the body of a request that hasn't signed in is read first.
            var requestBody = request.InputStream;
            if (offersNtlm && user == null)
            {
                requestBody = new MemoryStream();
                request.InputStream.CopyTo(requestBody);
                requestBody.Position = 0;
            }
            if (ntlm?[8] == 1)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "NTLM " + Convert.ToBase64String(NtlmChallenge()));
                response.Close();
                return;
            }
            if (ntlm?[8] == 3)
                user = new GenericPrincipal(new GenericIdentity(NtlmUserName(ntlm), "NTLM"), new string[0]);
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var environment = new Dictionary<string, object>(StringComparer.Ordinal);
            var body = new ResponseStream(response.OutputStream, () =>
            {
                SendHeaders(environment, responseHeaders, response);
                if (response.StatusCode == 401 && offersNtlm && user == null)
                    response.AddHeader("WWW-Authenticate", "NTLM");
            });
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers)
                requestHeaders[name] = new[] { request.Headers[name] };
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            if (_pathBase.Length > 0 && path.StartsWith(_pathBase, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(_pathBase.Length);

            // Unlike the Katana HttpListener host, this sets no owin.Version,
            // owin.RequestProtocol, server.OnSendingHeaders or local address and port keys, so
            // middleware that reads them finds none.
            environment["owin.RequestMethod"] = request.HttpMethod;
            environment["owin.RequestScheme"] = request.IsSecureConnection ? "https" : "http";
            environment["owin.RequestPathBase"] = _pathBase;
            environment["owin.RequestPath"] = path.Length == 0 ? "/" : path;
            environment["owin.RequestQueryString"] = request.Url.Query.TrimStart('?');
            environment["owin.RequestHeaders"] = requestHeaders;
            environment["owin.RequestBody"] = requestBody;
            environment["owin.ResponseHeaders"] = responseHeaders;
            environment["owin.ResponseBody"] = body;
            // Only Dispose cancels this token. The Katana host also cancels it when the client
            // disconnects.
            environment["owin.CallCancelled"] = _stopping.Token;
            environment["server.User"] = user;
            environment["server.RemoteIpAddress"] = request.RemoteEndPoint?.Address.ToString();
            environment["server.IsLocal"] = request.IsLocal;
            try
            {
                await _app(environment).ConfigureAwait(false);
                body.Start();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unhandled exception in the OWIN pipeline: " + ex);
                if (!body.Started)
                {
                    responseHeaders.Clear();
                    environment["owin.ResponseStatusCode"] = 500;
                    environment.Remove("owin.ResponseReasonPhrase");
                    body.Start();
                }
                else
                {
                    response.Abort();
                    return;
                }
            }
            try
            {
                response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException || ex is ObjectDisposedException)
            {
                // The client went away.
            }
        }

        /// <summary>An NTLM message (negotiate 1, challenge 2, authenticate 3 at byte 8) from an Authorization header, or null.</summary>
        private static byte[] NtlmMessage(string authorization)
        {
            var parts = authorization?.Split(' ');
            if (parts?.Length != 2 || !(parts[0].Equals("NTLM", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("Negotiate", StringComparison.OrdinalIgnoreCase)))
                return null;
            try
            {
                var message = Convert.FromBase64String(parts[1]);
                return message.Length >= 12 && Encoding.ASCII.GetString(message, 0, 8) == "NTLMSSP\0" ? message : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A challenge message: empty target name, target info holding only its end (at 56, after the version field),
        /// flags Unicode, request target, NTLM, always sign, extended session security and target info, a random
        /// server challenge.
        /// </summary>
        private static byte[] NtlmChallenge()
        {
            var message = new byte[60];
            Encoding.ASCII.GetBytes("NTLMSSP\0").CopyTo(message, 0);
            message[8] = 2;
            BitConverter.GetBytes(56).CopyTo(message, 16);
            BitConverter.GetBytes(0x00888205).CopyTo(message, 20);
            var serverChallenge = new byte[8];
            new Random().NextBytes(serverChallenge);
            serverChallenge.CopyTo(message, 24);
            BitConverter.GetBytes((short)4).CopyTo(message, 40);
            BitConverter.GetBytes((short)4).CopyTo(message, 42);
            BitConverter.GetBytes(56).CopyTo(message, 44);
            return message;
        }

        /// <summary>DOMAIN\user from an authenticate message (domain and user fields at 28 and 36, flags at 60).</summary>
        private static string NtlmUserName(byte[] message)
        {
            var unicode = message.Length >= 64 && (BitConverter.ToUInt32(message, 60) & 1) != 0;
            string Field(int at) => (unicode ? Encoding.Unicode : Encoding.ASCII).GetString(message, BitConverter.ToInt32(message, at + 4), BitConverter.ToUInt16(message, at));
            var domain = Field(28);
            return domain.Length > 0 ? domain + "\\" + Field(36) : Field(36);
        }

        /// <summary>Copies status and headers to the listener's response; the headers HttpListener keeps as properties go there.</summary>
        private static void SendHeaders(IDictionary<string, object> environment, IDictionary<string, string[]> headers, HttpListenerResponse response)
        {
            response.StatusCode = environment.TryGetValue("owin.ResponseStatusCode", out var status) && status is int code ? code : 200;
            if (environment.TryGetValue("owin.ResponseReasonPhrase", out var reason) && reason is string phrase && phrase.Length > 0)
                response.StatusDescription = phrase;
            foreach (var header in headers)
            {
                var value = string.Join(", ", header.Value);
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                        response.ContentLength64 = long.Parse(value);
                        break;
                    case "content-type":
                        response.ContentType = value;
                        break;
                    case "transfer-encoding":
                        response.SendChunked = value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                    case "connection":
                        response.KeepAlive = value.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0;
                        break;
                    case "keep-alive":
                        break;
                    default:
                        foreach (var item in header.Value)
                            response.Headers.Add(header.Key, item);
                        break;
                }
            }
        }

        public void Dispose()
        {
            _stopping.Cancel();
            try
            {
                _listener.Stop();
            }
            finally
            {
                _listener.Close();
            }
        }
    }

    /// <summary>The response body: sends status and headers before the first byte (or when the request ends).</summary>
    internal sealed class ResponseStream : Stream
    {
        private readonly Stream _inner;
        private readonly Action _sendHeaders;

        public ResponseStream(Stream inner, Action sendHeaders)
        {
            _inner = inner;
            _sendHeaders = sendHeaders;
        }

        public bool Started { get; private set; }

        public void Start()
        {
            if (Started) return;
            Started = true;
            _sendHeaders();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Start();
            _inner.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            Start();
            return _inner.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void Flush()
        {
            Start();
            _inner.Flush();
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
