// Stand-in for Ninject.Web.WebApi.OwinHost's UseNinjectWebApi and the HttpMessageHandlerAdapter of
// Microsoft.AspNet.WebApi.Owin (neither served here). UseNinjectWebApi points the configuration's DependencyResolver at
// the kernel given to UseNinject and adds a middleware that runs each request through Web API's HttpServer: the OWIN
// request becomes an HttpRequestMessage (with the server's user as the request principal), the answer is copied back.
// A 404 because no route matched goes on to the next middleware instead, so the file server can answer it.
// Extension in namespace Owin, beside the other IAppBuilder extensions, because that is where Startup calls it from.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;
using Ninject;
using Ninject.Web.Common.OwinHost;
using Ninject.Web.WebApi;
using Ninject.Web.WebApi.OwinHost;

namespace Ninject.Web.WebApi.OwinHost
{
    public class WebApiOwinMiddleware : OwinMiddleware
    {
        private readonly HttpConfiguration _configuration;
        private readonly HttpMessageInvoker _invoker;

        public WebApiOwinMiddleware(OwinMiddleware next, HttpConfiguration configuration) : base(next)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri)
            {
                Content = new StreamContent(owinRequest.Body ?? System.IO.Stream.Null)
            };
            foreach (var header in owinRequest.Headers)
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);

            var policy = _configuration.IncludeErrorDetailPolicy;
            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = _configuration,
                Principal = owinRequest.User,
                IsLocal = owinRequest.IsLocal,
                IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always
                    || policy != IncludeErrorDetailPolicy.Never && owinRequest.IsLocal,
                VirtualPathRoot = owinRequest.PathBase.HasValue ? owinRequest.PathBase.Value : "/",
                Url = new UrlHelper(request),
            });

            HttpResponseMessage response = null;
            try
            {
                response = await _invoker.SendAsync(request, owinRequest.CallCancelled);
                if (response.StatusCode == HttpStatusCode.NotFound
                    && request.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out var noRoute) && noRoute is bool unmatched && unmatched)
                {
                    await Next.Invoke(context);
                    return;
                }
                await CopyResponse(response, context.Response);
            }
            finally
            {
                request.DisposeRequestResources();
                request.Dispose();
                response?.Dispose();
            }
        }

        private static async Task CopyResponse(HttpResponseMessage response, IOwinResponse owinResponse)
        {
            owinResponse.StatusCode = (int)response.StatusCode;
            owinResponse.ReasonPhrase = response.ReasonPhrase;
            foreach (var header in response.Headers)
                owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
            if (response.Content == null)
            {
                owinResponse.ContentLength = 0;
                return;
            }
            // Asking for the length first makes the content work it out where it can (buffered, file or byte content).
            var length = response.Content.Headers.ContentLength;
            foreach (var header in response.Content.Headers)
                owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
            if (length == null)
                owinResponse.Headers.Set("Transfer-Encoding", "chunked");
            await response.Content.CopyToAsync(owinResponse.Body);
        }
    }
}

namespace Owin
{
    public static class NinjectWebApiAppBuilderExtensions
    {
        /// <summary>
        /// Serves Web API with config: its dependency resolver becomes the kernel given to UseNinject (the one WebApiModule
        /// binds, else a resolver over the kernel), and requests run through Web API at this point of the pipeline.
        /// </summary>
        public static IAppBuilder UseNinjectWebApi(this IAppBuilder app, HttpConfiguration config)
        {
            if (!app.Properties.TryGetValue(OwinKernel.KernelFactoryKey, out var factory) || !(factory is Func<IKernel> createKernel))
                throw new InvalidOperationException("UseNinject must be called before UseNinjectWebApi.");
            var kernel = createKernel();
            config.DependencyResolver = kernel.TryGet(typeof(IDependencyResolver)) as IDependencyResolver ?? new NinjectDependencyResolver(kernel);
            return app.Use<WebApiOwinMiddleware>(config);
        }
    }
}
