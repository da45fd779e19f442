/*
 * Exposes the switch's per-port MAC binding over HTTP: GET reads switch info and port bindings
 * through an MPROSwitchInterface, and PUT writes a port list back through another one. The
 * device's own MAC is blanked on bound ports when read and is filled back into bound ports that
 * arrive without an address, so a client can send back what it received. Both actions turn an
 * InvalidOperationException into 501 Not Implemented and any other failure into 500.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Monitor.MonitorApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    [Authorize]
    [RoutePrefix("api/macbinding")]
    public class MacBindingController : MonitorApiController
    {
        public MacBindingController(Logger logger) : base(logger)
        {
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(MPROSwitchInfo))]
        public IHttpActionResult GetSwitchInfo()
        {
            try
            {
                // The interface is disposed when the using block ends, including when an exception
                // escapes to the handlers below.
                using (var swInterface = new MPROSwitchInterface())
                {
                    _logger.Log(LogLevel.Information, "Reading MAC binding state from the switch...");
                    var swInfo = swInterface.GetSwitchInfo();
                    // Clears the password before the object is serialized into the response.
                    swInfo.Password = null;
                    swInfo.PortInfo = swInterface.GetMacBinding();
                    // Only ports with binding enabled whose address equals the switch-reported MAC
                    // are blanked; a bound port holding some other MAC is returned unchanged.
                    swInfo.PortInfo.Where(pi => pi.MacBindingEnabled && pi.MacAddress == swInfo.MacAddress).Do(pi => pi.MacAddress = null); // Prevent returning our device MAC on bound ports.

                    return Ok(swInfo);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Any message containing "firmware", in any letter case, gives "invalid firmware
                // version."; any other message gives "invalid operation.".
                var errMessage = "Unable to get switch MAC binding - " + (ex.Message.ToLower().Contains("firmware") ? "invalid firmware version." : "invalid operation.");
                _logger.Log(LogLevel.Error, ex, errMessage);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotImplemented, errMessage));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get switch MAC binding.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get switch MAC binding."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public IHttpActionResult SetMacBinding(List<MPROSwitchPortInfo> switchPorts)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // An empty list passes this check and is still sent to the switch.
            if (switchPorts == null)
            {
                return BadRequest("SwitchPorts are required.");
            }

            try
            {
                using (var swInterface = new MPROSwitchInterface())
                {
                    _logger.Log(LogLevel.Information, "Setting MAC binding state on the switch...");
                    // Switch info is read here only to supply the device MAC for bound ports that
                    // have no address.
                    var swInfo = swInterface.GetSwitchInfo();
                    // Items of the caller's list are changed in place before the whole list is
                    // sent.
                    switchPorts.Where(pi => pi.MacBindingEnabled && string.IsNullOrEmpty(pi.MacAddress)).Do(pi => pi.MacAddress = swInfo.MacAddress); // Set our device MAC on bound ports.
                    swInterface.SetMacBinding(switchPorts);

                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Uses the same firmware-message rule as the read path.
                var errMessage = "Unable to set switch MAC binding - " + (ex.Message.ToLower().Contains("firmware") ? "invalid firmware version." : "invalid operation.");
                _logger.Log(LogLevel.Error, ex, errMessage);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotImplemented, errMessage));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set switch MAC binding.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set switch MAC binding."));
            }
        }
    }
}
