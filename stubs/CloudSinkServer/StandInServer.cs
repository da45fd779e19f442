// Stand-in server for the cloud and sink APIs (see CloudSinkServer.csproj): the HTTP side. One HttpListener on
// 127.0.0.1 with two ports; each request goes to the API its port and base path name, through a small route table,
// with bearer tokens checked for every route not marked anonymous. State lives in Store, under one lock.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudSinkServer
{
    /// <summary>A request as a route handler sees it.</summary>
    public class Call
    {
        public string Api;
        public string Method;
        public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public NameValueCollection Query;
        public string ContentType;
        public byte[] BodyBytes;
        public string AccessToken;
        public string Subject;

        public string this[string name] => Values[name];

        public long Long(string name) => long.TryParse(Values[name], out var value) ? value : -1;

        /// <summary>The JSON body; null for none or a JSON null.</summary>
        public JToken Json()
        {
            var text = Encoding.UTF8.GetString(BodyBytes);
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var token = JToken.Parse(text);
            return token.Type == JTokenType.Null ? null : token;
        }

        // Parsed here rather than with System.Web's HttpUtility: loading System.Web inside a test process on Mono
        // empties ConfigurationManager.AppSettings for the rest of that process.
        public NameValueCollection Form()
        {
            var form = new NameValueCollection();
            foreach (var pair in Encoding.UTF8.GetString(BodyBytes).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form.Add(WebUtility.UrlDecode(parts[0]), parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "");
            }
            return form;
        }
    }

    /// <summary>A response: JSON, or bytes of a content type.</summary>
    public class Answer
    {
        public int Status = 200;
        public JToken Json;
        public byte[] Bytes;
        public string ContentType;

        public static Answer Ok(JToken json) => new Answer { Json = json };
        public Answer WithStatus(int status) { Status = status; return this; }
        public static Answer Empty(int status = 204) => new Answer { Status = status };
        public static Answer File(byte[] bytes, string contentType) => new Answer { Bytes = bytes, ContentType = contentType };

        /// <summary>An error in the shape of a Web API HttpError: {"Message": ...}.</summary>
        public static Answer Error(int status, string message) => new Answer { Status = status, Json = new JObject { ["Message"] = message } };
    }

    public class StandInServer : IDisposable
    {
        public const string Cloud = "cloud", Sink = "sink", Cylance = "cylance", Recaptcha = "recaptcha";

        private class Route
        {
            public string Api, Method;
            public string[] Segments;
            public bool Anonymous;
            public Func<Call, Answer> Handler;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Route> _routes = new List<Route>();
        private readonly int _cloudPort, _sinkPort;

        public Store Store { get; }
        public Uri CloudUri => new Uri($"http://127.0.0.1:{_cloudPort}/");
        public Uri SinkUri => new Uri($"http://127.0.0.1:{_sinkPort}/");
        public Uri CylanceUri => new Uri(CloudUri, "cylance/");
        public Uri RecaptchaUri => new Uri(CloudUri, "recaptcha/");

        /// <param name="seedFile">The starting state; null for cloudsink-seed.json in the application folder.</param>
        public StandInServer(int cloudPort, int sinkPort, string seedFile = null)
        {
            _cloudPort = cloudPort;
            _sinkPort = sinkPort;
            seedFile = seedFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudsink-seed.json");
            Store = new Store(JObject.Parse(System.IO.File.ReadAllText(seedFile)), SinkUri);
            _listener.Prefixes.Add(CloudUri.ToString());
            _listener.Prefixes.Add(SinkUri.ToString());
            Apis.Register(this);
        }

        /// <summary>Adds a route; "{name}" segments match one path segment each.</summary>
        public void Map(string api, string method, string template, Func<Call, Answer> handler, bool anonymous = false)
        {
            _routes.Add(new Route { Api = api, Method = method, Segments = template.Trim('/').Split('/'), Anonymous = anonymous, Handler = handler });
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Serve(context));
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            Answer answer;
            try
            {
                answer = Dispatch(context.Request);
            }
            catch (JsonException ex)
            {
                answer = Answer.Error(400, "The request is invalid. " + ex.Message);
            }
            catch (Exception ex)
            {
                answer = Answer.Error(500, "An error has occurred. " + ex.Message);
            }

            try
            {
                var response = context.Response;
                response.StatusCode = answer.Status;
                byte[] bytes = answer.Bytes;
                if (answer.Json != null)
                {
                    bytes = Encoding.UTF8.GetBytes(answer.Json.ToString(Formatting.None));
                    response.ContentType = "application/json; charset=utf-8";
                }
                else if (bytes != null)
                {
                    response.ContentType = answer.ContentType;
                }
                if (bytes != null)
                {
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private Answer Dispatch(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            string api;
            if (request.Url.Port == _sinkPort)
                api = Sink;
            else if (path.StartsWith(Cylance + "/", StringComparison.OrdinalIgnoreCase))
                api = Cylance;
            else if (path.StartsWith(Recaptcha + "/", StringComparison.OrdinalIgnoreCase))
                api = Recaptcha;
            else
                api = Cloud;
            if (api == Cylance || api == Recaptcha)
                path = path.Substring(api.Length + 1);

            var call = new Call { Api = api, Method = request.HttpMethod, Query = request.QueryString, ContentType = request.ContentType };
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                call.BodyBytes = body.ToArray();
            }

            var segments = path.Split('/');
            var route = _routes.FirstOrDefault(r => (r.Api == api || r.Api == null) && r.Method == call.Method && Match(r.Segments, segments, call.Values));
            if (route == null)
                return Answer.Error(404, $"No HTTP resource was found that matches the request URI '{request.Url}'.");

            lock (Store)
            {
                // The stand-in's own switches (Api null) answer even while an API is unavailable.
                if (route.Api != null && Store.Unavailable.Contains(api))
                    return Answer.Error(503, "service unavailable");

                if (!route.Anonymous)
                {
                    var header = request.Headers["Authorization"];
                    call.AccessToken = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring("Bearer ".Length).Trim() : null;
                    call.Subject = call.AccessToken == null ? null : Store.CheckToken(api, call.AccessToken);
                    if (call.Subject == null)
                        return Answer.Error(401, "Authorization has been denied for this request.");
                }
                return route.Handler(call);
            }
        }

        private static bool Match(string[] template, string[] segments, Dictionary<string, string> values)
        {
            if (template.Length != segments.Length)
                return false;
            values.Clear();
            for (int i = 0; i < template.Length; i++)
            {
                if (template[i].StartsWith("{"))
                    values[template[i].Trim('{', '}')] = Uri.UnescapeDataString(segments[i]);
                else if (!template[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }
    }
}
