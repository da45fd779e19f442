using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Valrator.Libraries.WebApi;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;

namespace Valrator.Monitor.MonitorApi
{
    /// <summary>
    /// Configures the HttpConfiguration used by Startup. It sets up attribute routes plus a
    /// conventional api/{controller}/{id} route, JSON as the only formatter, message handlers for
    /// caching headers and logging, and custom exception logging and handling.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            var formatter = new JsonMediaTypeFormatter();
            formatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            // Dates are written in ISO 8601 and in UTC, and incoming date strings are parsed as
            // DateTimeOffset.
            formatter.SerializerSettings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            formatter.SerializerSettings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc;
            formatter.SerializerSettings.DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTimeOffset;
            formatter.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;

            // Clearing first drops the default XML and form formatters, so every response is JSON
            // whatever the Accept header asks for.
            config.Formatters.Clear();
            config.Formatters.Add(formatter);

            config.MessageHandlers.Add(new WebApiCacheControlHandler());
            config.MessageHandlers.Add(new WebApiLoggingHandler());

            config.Services.Add(typeof(IExceptionLogger), new WebApiExceptionLogger());
            // Replace is used here and not Add, because Web API keeps a single exception handler
            // but allows several exception loggers.
            config.Services.Replace(typeof(IExceptionHandler), new WebApiExceptionHandler());
        }
    }
}
