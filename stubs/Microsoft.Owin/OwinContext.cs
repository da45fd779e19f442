// Stand-in for Microsoft.Owin's OwinContext, OwinRequest, OwinResponse, HeaderDictionary, PathString and QueryString
// (Katana, not served here): typed views over the OWIN environment dictionary that the host fills per request
// (keys "owin.*" and "server.*" as in the OWIN specification).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinRequest
    {
        IOwinContext Context { get; }
        string Method { get; set; }
        string Scheme { get; }
        string Host { get; }
        PathString PathBase { get; set; }
        /// <summary>The request path below PathBase, unescaped, starting with "/".</summary>
        PathString Path { get; set; }
        QueryString QueryString { get; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
        string ContentType { get; }
        string RemoteIpAddress { get; }
        bool IsLocal { get; }
        /// <summary>The signed-in user the server found (null when anonymous).</summary>
        IPrincipal User { get; set; }
        CancellationToken CallCancelled { get; }
        T Get<T>(string key);
    }

    public interface IOwinResponse
    {
        IOwinContext Context { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        /// <summary>The values joined with ", ", or null when the header is absent.</summary>
        string Get(string key);
        void Set(string key, string value);
        void Append(string key, string value);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            Request = new OwinRequest(this);
            Response = new OwinResponse(this);
        }

        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }

        /// <summary>
        /// A stored value of another type gives default in this stub, whereas Katana's OwinContext
        /// casts it and so throws InvalidCastException.
        /// </summary>
        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(IOwinContext context)
        {
            Context = context;
        }

        public IOwinContext Context { get; }
        public string Method { get => Get<string>("owin.RequestMethod"); set => Context.Set("owin.RequestMethod", value); }
        public string Scheme => Get<string>("owin.RequestScheme");
        public string Host => Headers.Get("Host");
        public PathString PathBase { get => new PathString(Get<string>("owin.RequestPathBase")); set => Context.Set("owin.RequestPathBase", value.Value); }
        public PathString Path { get => new PathString(Get<string>("owin.RequestPath")); set => Context.Set("owin.RequestPath", value.Value); }
        public QueryString QueryString => new QueryString(Get<string>("owin.RequestQueryString"));
        public IHeaderDictionary Headers => new HeaderDictionary(Get<IDictionary<string, string[]>>("owin.RequestHeaders"));
        public Stream Body => Get<Stream>("owin.RequestBody");
        public string ContentType => Headers.Get("Content-Type");
        public string RemoteIpAddress => Get<string>("server.RemoteIpAddress");
        public bool IsLocal => Get<bool>("server.IsLocal");
        public IPrincipal User { get => Get<IPrincipal>("server.User"); set => Context.Set("server.User", value); }
        public CancellationToken CallCancelled => Get<CancellationToken>("owin.CallCancelled");

        /// <summary>scheme://host/pathbase/path?query, with the path escaped again.</summary>
        public Uri Uri => new Uri(Scheme + "://" + Host + PathBase.ToUriComponent() + Path.ToUriComponent() + QueryString.ToUriComponent());

        public T Get<T>(string key) => Context.Get<T>(key);
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IOwinContext context)
        {
            Context = context;
        }

        public IOwinContext Context { get; }

        /// <summary>200 until something sets it.</summary>
        public int StatusCode
        {
            get => Context.Environment.TryGetValue("owin.ResponseStatusCode", out var value) && value is int code ? code : 200;
            set => Context.Set("owin.ResponseStatusCode", value);
        }

        public string ReasonPhrase { get => Context.Get<string>("owin.ResponseReasonPhrase"); set => Context.Set("owin.ResponseReasonPhrase", value); }
        public IHeaderDictionary Headers => new HeaderDictionary(Context.Get<IDictionary<string, string[]>>("owin.ResponseHeaders"));
        public Stream Body { get => Context.Get<Stream>("owin.ResponseBody"); set => Context.Set("owin.ResponseBody", value); }
        public string ContentType { get => Headers.Get("Content-Type"); set => Headers.Set("Content-Type", value); }

        public long? ContentLength
        {
            get => long.TryParse(Headers.Get("Content-Length"), out var length) ? length : (long?)null;
            set
            {
                if (value.HasValue) Headers.Set("Content-Length", value.Value.ToString());
                else Headers.Remove("Content-Length");
            }
        }
    }

    /// <summary>Case-insensitive header names (the host's dictionaries are), each with one or more values.</summary>
    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly IDictionary<string, string[]> _store;

        public HeaderDictionary(IDictionary<string, string[]> store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public string Get(string key) => _store.TryGetValue(key, out var values) && values != null ? string.Join(", ", values) : null;

        public void Set(string key, string value)
        {
            if (value == null) _store.Remove(key);
            else _store[key] = new[] { value };
        }

        public void Append(string key, string value) =>
            _store[key] = _store.TryGetValue(key, out var values) && values != null ? values.Concat(new[] { value }).ToArray() : new[] { value };

        public string[] this[string key] { get => _store[key]; set => _store[key] = value; }
        public ICollection<string> Keys => _store.Keys;
        public ICollection<string[]> Values => _store.Values;
        public int Count => _store.Count;
        public bool IsReadOnly => _store.IsReadOnly;
        public void Add(string key, string[] value) => _store.Add(key, value);
        public void Add(KeyValuePair<string, string[]> item) => _store.Add(item);
        public void Clear() => _store.Clear();
        public bool Contains(KeyValuePair<string, string[]> item) => _store.Contains(item);
        public bool ContainsKey(string key) => _store.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, string[]>[] array, int arrayIndex) => _store.CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _store.GetEnumerator();
        public bool Remove(string key) => _store.Remove(key);
        public bool Remove(KeyValuePair<string, string[]> item) => _store.Remove(item);
        public bool TryGetValue(string key, out string[] value) => _store.TryGetValue(key, out value);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An unescaped request path ("" or starting with "/").</summary>
    public struct PathString
    {
        /// <summary>
        /// This stub takes any string, whereas Katana's PathString throws ArgumentException when a
        /// non-empty value does not start with "/".
        /// </summary>
        public PathString(string value)
        {
            Value = string.IsNullOrEmpty(value) ? null : value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public string ToUriComponent() => HasValue ? string.Join("/", Value.Split('/').Select(Uri.EscapeDataString)) : string.Empty;

        public override string ToString() => Value ?? string.Empty;
    }

    /// <summary>The escaped query string without its leading "?".</summary>
    public struct QueryString
    {
        public QueryString(string value)
        {
            Value = string.IsNullOrEmpty(value) ? null : value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public string ToUriComponent() => HasValue ? "?" + Value : string.Empty;

        public override string ToString() => ToUriComponent();
    }
}
