/*
 * Exposes MediaWatcher monitoring over HTTP under the api/mediaWatcher prefix, and each action
 * forwards to an injected IMediaWatcherService. Read actions return the service's result with
 * status 200, and write actions return 204 with no body. Every action catches any exception, logs
 * it as an error through the base class logger, and rethrows it as an HttpResponseException
 * carrying a 500 response whose message includes the exception text. The controller keeps no state
 * between requests apart from the service reference.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Monitoring.MediaHealth;
using Valrator.Libraries.Monitoring.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    /// <summary>
    /// Authorize on the class applies to every action, so unauthenticated callers are rejected
    /// before any action body runs.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/mediaWatcher")]
    public class MediaWatcherController : MonitorApiController
    {
        /// <summary>
        /// Assigned once in the constructor and never reassigned, so every action uses the same
        /// service instance.
        /// </summary>
        private readonly IMediaWatcherService _mediaWatcherService;

        /// <summary>
        /// The logger is handed to the base class, which exposes it as the _logger field used in
        /// every catch block here.
        /// </summary>
        public MediaWatcherController(Logger logger, IMediaWatcherService mediaWatcherService) : base(logger)
        {
            // Rejecting a null service here makes a misconfigured container fail at construction
            // instead of returning a 500 on the first request.
            _mediaWatcherService = mediaWatcherService ??
                                   throw new ArgumentNullException(nameof(mediaWatcherService));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(Libraries.Monitoring.MediaHealth.AggregateMediaWatcher))]
        public IHttpActionResult GetAggregateMediaWatcher()
        {
            try
            {
                // Any exception the service throws lands in the catch below rather than in Web
                // API's default error handling.
                var aggregateMediaWatcher = _mediaWatcherService.GetAggregateMediaWatcher();
                return Ok(aggregateMediaWatcher);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get aggregate MediaWatcher.");
                // Web API sends the response inside an HttpResponseException as-is, so the client
                // receives a 500 whose message ends with ex.Message and shows the service's own
                // error text.
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get aggregate MediaWatcher: {ex.Message}"));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public IHttpActionResult SetAggregateMediaWatcher(AggregateMediaWatcher aggregateMediaWatcher)
        {
            try
            {
                _mediaWatcherService.SetAggregateMediaWatcher(aggregateMediaWatcher);
                // Returns 204 on success with no body, which matches the declared void response
                // type.
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set aggregate MediaWatcher.");
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get aggregate MediaWatcher: {ex.Message}"));
            }
        }

        [HttpGet]
        [Route("monitoredStreams/keys")]
        [ResponseType(typeof(List<MediaHealthKey>))]
        public IHttpActionResult GetMonitoredStreamKeys()
        {
            try
            {
                // The service's key list is serialized unchanged, so an empty list returns 200
                // with an empty array.
                var monitoredStreams = _mediaWatcherService.GetMonitoredStreamKeys();
                return Ok(monitoredStreams);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get persistent streams from MediaWatcher.");
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get persistent streams from MediaWatcher: {ex.Message}"));
            }
        }

        [HttpGet]
        [Route("monitoredStreams/stats")]
        [ResponseType(typeof(List<MediaHealthStatistics>))]
        public IHttpActionResult GetMonitoredStreamStats(MediaHealthKey mediaHealthKey)
        {
            try
            {
                // The key is passed through untouched, and the service alone decides which
                // statistics it selects.
                var monitoredStreamStats = _mediaWatcherService.GetMonitoredStreamStats(mediaHealthKey);
                return Ok(monitoredStreamStats);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get persistent stream stats from MediaWatcher.");
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get persistent stream stats from MediaWatcher: {ex.Message}"));
            }
        }

        [HttpGet]
        [Route("switches")]
        [ResponseType(typeof(List<MonitoredSwitch>))]
        public IHttpActionResult GetMonitoredSwitches()
        {
            try
            {
                var monitoredSwitches = _mediaWatcherService.GetMonitoredSwitches();
                return Ok(monitoredSwitches);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get switches list from MediaWatcher.");
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get switches list from MediaWatcher: {ex.Message}"));
            }
        }

        [HttpPut]
        [Route("switches")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetMonitoredSwitches(MonitoredSwitch[] switchArray)
        {
            try
            {
                // The call is awaited inside the try, so a faulted task is rethrown here and
                // turned into the same logged 500 response; without the await, the failure would
                // escape this catch.
                await _mediaWatcherService.SetMonitoredSwitches(switchArray);
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set switch configurations from MediaWatcher.");
                throw new HttpResponseException(
                    Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        $"Unable to get switches list from MediaWatcher: {ex.Message}"));
            }
        }
    }
}
