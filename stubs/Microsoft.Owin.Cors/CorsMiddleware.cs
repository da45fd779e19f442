// Stand-in for Katana's Microsoft.Owin.Cors (CorsOptions, CorsPolicyProvider, CorsMiddleware, Owin.CorsExtensions),
// not served here. For a request with an Origin header the policy is resolved; a preflight (OPTIONS with
// Access-Control-Request-Method) is answered here without going further: 200 with the allow headers for a listed
// origin, 400 without them otherwise. Other requests from a listed origin get Allow-Origin (and Allow-Credentials)
// and go on down the pipeline.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Cors;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public CorsPolicyProvider PolicyProvider { get; set; }
    }

    public class CorsPolicyProvider
    {
        /// <summary>Gives the policy for a request; a null policy leaves the request without CORS handling.</summary>
        public Func<IOwinRequest, Task<CorsPolicy>> PolicyResolver { get; set; }

        public virtual Task<CorsPolicy> GetCorsPolicyAsync(IOwinRequest request) =>
            PolicyResolver == null ? Task.FromResult<CorsPolicy>(null) : PolicyResolver(request);
    }

    public class CorsMiddleware : OwinMiddleware
    {
        private readonly CorsOptions _options;

        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var origin = request.Headers.Get("Origin");
            var policy = origin == null || _options.PolicyProvider == null ? null : await _options.PolicyProvider.GetCorsPolicyAsync(request);
            if (policy == null)
            {
                await Next.Invoke(context);
                return;
            }

            var allowed = policy.Origins.Contains(origin, StringComparer.OrdinalIgnoreCase);
            var headers = context.Response.Headers;
            var requestedMethod = request.Headers.Get("Access-Control-Request-Method");
            var preflight = string.Equals(request.Method, "OPTIONS", StringComparison.OrdinalIgnoreCase) && requestedMethod != null;
            if (allowed)
            {
                headers.Set("Access-Control-Allow-Origin", origin);
                headers.Append("Vary", "Origin");
                if (policy.SupportsCredentials)
                    headers.Set("Access-Control-Allow-Credentials", "true");
            }
            if (!preflight)
            {
                await Next.Invoke(context);
                return;
            }

            context.Response.StatusCode = allowed ? 200 : 400;
            if (!allowed)
                return;
            if (policy.AllowAnyMethod)
                headers.Set("Access-Control-Allow-Methods", requestedMethod);
            var requestedHeaders = request.Headers.Get("Access-Control-Request-Headers");
            if (policy.AllowAnyHeader && !string.IsNullOrEmpty(requestedHeaders))
                headers.Set("Access-Control-Allow-Headers", requestedHeaders);
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options) => app.Use<CorsMiddleware>(options);
    }
}
