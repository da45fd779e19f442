/*
 * Exposes authenticated GET endpoints under api/alertlogs that return the alert log, either as a
 * DTO of entries or as a plain-text Alert.log download. Both actions read the log named "Alert"
 * through base-class helpers and use the logger passed to the base constructor. Any failure is
 * logged and turned into a 500 response with a fixed message.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.WebApi;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    [Authorize]
    [RoutePrefix("api/alertlogs")]
    public class AlertLogController : MonitorApiController
    {
        public AlertLogController(Logger logger) : base(logger) { }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(GetAlertLogDto))]
        public IHttpActionResult GetAlertLogs()
        {
            try
            {
                // The log name here and in the download action must match, or the two endpoints
                // would describe different logs.
                var results = new GetAlertLogDto() { Logs = GetAlertLogEntries("Alert") };
                return Ok(results);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the alert logs.");
                // Throwing HttpResponseException makes Web API send this 500 response as built,
                // rather than treating it as an unhandled error.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the alert logs."));
            }
        }

        [HttpGet]
        [Route("download")]
        [ResponseType(typeof(FileStreamActionResult))]
        public IHttpActionResult GetAlertLogsFile()
        {
            try
            {
                var fileStream = GetAlertLogFileStream("Alert");
                FileStreamActionResult results = new FileStreamActionResult("Alert.log", MediaTypeHeaderValue.Parse("text/plain"), fileStream);

                return results;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the alert logs.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the alert logs."));
            }
        }
    }
}
