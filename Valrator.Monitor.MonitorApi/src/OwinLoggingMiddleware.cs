using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Owin;
using Valrator.Libraries.CoreFramework;

namespace Valrator.Monitor.MonitorApi
{
    /// <summary>
    /// Logs every request that reaches the OWIN pipeline (API calls, static files and preflights):
    /// method, path, status, time taken and the signed-in user. A failure further down is logged
    /// and rethrown.
    /// </summary>
    public class OwinLoggingMiddleware : OwinMiddleware
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        public OwinLoggingMiddleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            var user = request.User?.Identity?.IsAuthenticated == true ? request.User.Identity.Name : "anonymous";
            var timer = Stopwatch.StartNew();

            try
            {
                await Next.Invoke(context);
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, string.Format("Owin request failed -- {0} {1} ({2} {3}ms)", request.Method, request.Path, user, timer.ElapsedMilliseconds));
                throw;
            }

            log.Log(LogLevel.Debug, string.Format("Owin request -- {0} {1}{2} ({3} {4}ms {5} {6})", request.Method, request.Path, request.QueryString, context.Response.StatusCode, timer.ElapsedMilliseconds, user, request.RemoteIpAddress));
        }
    }
}
