/*
 * Three hooks for the ASP.NET Web API pipeline. An exception handler answers any unhandled
 * exception with a bare 500, an exception logger records each exception at warning level, and a
 * delegating handler logs every request and its response at debug level with timing and sizes.
 * They are independent of each other, and each works only once registered with the Web API
 * configuration.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;
using Valrator.Libraries.CoreFramework;

namespace Valrator.Libraries.WebApi
{
    public class WebApiExceptionHandler : ExceptionHandler
    {
        public override void Handle(ExceptionHandlerContext context)
        {
            // Do not allow Web Api internal exceptions to cross the tcp boundary; send a 500/internal server error to client
            context.Result = new InternalServerErrorResult(context.Request);
        }
    }

    public class WebApiExceptionLogger : ExceptionLogger
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        public override void Log(ExceptionLoggerContext context)
        {
            // CatchBlock.Name names the pipeline stage that caught the exception, which tells
            // apart faults from different layers in the log.
            log.Log(LogLevel.Warning, context.Exception, "Web Api exception (caught by " + context.CatchBlock.Name + ")");
        }
    }

    public class WebApiLoggingHandler : DelegatingHandler
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancelToken)
        {
            // A fresh GUID ties the request line to its response line when concurrent requests
            // interleave in the log.
            var requestResponseId = System.Guid.NewGuid().ToString();
            string method = null;
            string uri = null;
            long reqsize = 0;
            string status = null;
            long rspsize = 0;

            var timer = new System.Diagnostics.Stopwatch();

            if (request != null)
            {
                method = request.Method.Method;
                uri = request.RequestUri.AbsoluteUri;
                // Request size is taken from the Content-Length header, and stays 0 when there is
                // no content or no length.
                if (request.Content != null)
                    reqsize = request.Content.Headers == null || !request.Content.Headers.ContentLength.HasValue ? 0 : request.Content.Headers.ContentLength.Value;
            }
            log.Log(LogLevel.Debug, "Web Api request   (" + requestResponseId + ") -- " + method + " " + uri + " (" + FormatSize(reqsize) + ")");

            timer.Start();
            // If the inner handler throws, the exception propagates and no response line is
            // written for this id.
            var response = await base.SendAsync(request, cancelToken);
            timer.Stop();

            if (response != null)
            {
                status = response.StatusCode.ToString();
                if (response.Content != null && response.Content.Headers != null && response.Content.Headers.ContentLength.HasValue)
                {
                    rspsize = response.Content.Headers.ContentLength.Value;
                }
            }
            // Status is the enum name, such as OK or NotFound; {4:n} prints milliseconds with two
            // decimals, so 1234 shows as 1,234.00ms under an en-US culture.
            log.Log(LogLevel.Debug, string.Format("Web Api response  ({0}) -- {1} {2} ({3} {4:n}ms {5})", requestResponseId, method, uri, status, timer.ElapsedMilliseconds, FormatSize(rspsize)));

            return response;
        }

        private string FormatSize(long size)
        {
            // From 10240 bytes up, sizes show in KiB with one decimal, so 15360 gives 15.0 KiB;
            // smaller ones stay in bytes, so 2048 gives 2,048 B.
            if (size >= 10240)
                return string.Format("{0:n1} KiB", size / 1024d);
            return string.Format("{0:n0} B", size);
        }
    }
}
