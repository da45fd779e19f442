/*
 * Serves the unit snapshot held by IUnitDataService. Its actions return the unit, export it as a
 * text file with the account's unit fields attached to a clone, return those fields with any
 * warranty overrides applied, trigger an agent reload, and switch a disk's locate indicator. Every
 * action first awaits EnsureMonitorAgentIsReadyAsync and reads Unit from the service at that
 * moment. A Locate change is made on the service's own disk object, so later reads see it. On APS7
 * units without an Adaptec RAID controller, locate is set by reading one byte over SMBus, changing
 * one bit and writing it back. Every failure is logged and reported as 500.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Monitor.MonitorApi;
using Valrator.Libraries.WebApi;
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.IO;
using Valrator.Libraries.Monitoring.Raid;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    [Authorize]
    [RoutePrefix("api/unit")]
    public class UnitController : MonitorApiController
    {
        private readonly IUnitDataService _unitDataService;
        private readonly IAccountService _accountService;
        private readonly ISMBusService _smbusService;

        /// <summary>
        /// Each service must be non-null or ArgumentNullException is thrown; the logger, app state
        /// service and reload delegate go to the base.
        /// </summary>
        public UnitController(Logger logger, IAppStateService appStateService, IUnitDataService unitDataService, IAccountService accountService, ISMBusService smbusService, Action reload) : base(logger, appStateService, reload)
        {
            _unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _smbusService = smbusService ?? throw new ArgumentNullException(nameof(smbusService));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(Unit))]
        public async Task<IHttpActionResult> GetUnit()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // A missing unit is thrown into this method's own catch, so the caller gets 500
                // rather than 404.
                if (_unitDataService.Unit == null)
                {
                    throw new InvalidOperationException("Unable to get the unit data.");
                }

                return Ok(_unitDataService.Unit);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the unit data.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the unit data."));
            }
        }

        [HttpPut]
        [Route("disk")]
        [ResponseType(typeof(Unit))]
        public async Task<IHttpActionResult> UpdateDisk(Disk disk)
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                var unit = _unitDataService.Unit;

                if (unit == null || unit.Disks == null)
                {
                    throw new InvalidOperationException("Unable to get the unit data.");
                }

                // A disk key that matches no disk returns 200 with an empty body; SingleOrDefault
                // throws when two disks share a key, which gives 500.
                var unitDisk = unit.Disks.SingleOrDefault(d => d.DiskKey == disk.DiskKey);

                if (unitDisk != null)
                {
                    // On other unit types, or when an Adaptec controller exists, the stored disk
                    // is returned with its Locate unchanged.
                    if (unit.Type == UnitType.APS7) // Only supported on the APS7 Backplane.
                    {
                        if (!AdaptecRaidInterface.ControllerExists)
                        {
                            try
                            {
                                // One byte is read into buffer, one bit is changed, and the byte
                                // is written back, so the bits of other disks keep their values.
                                byte[] buffer = new byte[1];
                                _smbusService.ReadTelementryRegister(0xC0, 0x42, 1, buffer);

                                if (disk.Locate)
                                {
                                    // The bit number is the target ID minus 4; for example, target
                                    // 6 gives bit 2 and mask 0x04, which is set with OR and
                                    // cleared with AND of 0xFB. Only targets 4 to 11 reach a bit
                                    // inside the byte, because the byte cast turns any other mask
                                    // into zero.
                                    buffer[0] |= (byte)(1 << (unitDisk.ScsiTargetId - 4));
                                }
                                else
                                {
                                    buffer[0] &= (byte)~(1 << (unitDisk.ScsiTargetId - 4));
                                }

                                // The register number and the updated byte are sent together as a
                                // two-byte write.
                                _smbusService.WriteData(0xC0, new byte[] { 0x42, buffer[0] }, 2);

                                // The stored disk's Locate is updated only after the write
                                // succeeds.
                                unitDisk.Locate = disk.Locate;
                                _logger.Log(LogLevel.Information, "Set disk locate for targetId {0} to {1}", unitDisk.ScsiTargetId, unitDisk.Locate);
                            }
                            catch (Exception ex)
                            {
                                // The HttpResponseException thrown here is caught again by the
                                // outer handler, which logs a second entry and returns an
                                // equivalent 500.
                                _logger.Log(LogLevel.Error, ex, "Unable to update disk locate register in backplane hardware.");
                                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to update the disk data."));
                            }
                        }
                    }

                    // The response is the stored disk, not the request body.
                    return Ok(unitDisk);
                }

                return Ok();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to update the disk data.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to update the disk data."));
            }
        }

        [HttpGet]
        [Route("export")]
        [ResponseType(typeof(FileStreamActionResult))]
        public async Task<IHttpActionResult> ExportUnit()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (_unitDataService.Unit == null)
                {
                    throw new InvalidOperationException("Unable to export the unit.");
                }

                // The account fields are attached to a clone, so the Unit held by the service is
                // left as it was.
                var exportUnit = _unitDataService.Unit.Clone();

                if (_accountService.UnitFields != null)
                {
                    exportUnit.UnitFields = _accountService.UnitFields.Clone();
                }

                // The file is named after the serial number, and its body is the UTF-8 bytes of
                // ToPrettyString.
                return new FileStreamActionResult(
                    exportUnit.SerialNumber + ".txt",
                    MediaTypeHeaderValue.Parse("text/plain"),
                    new MemoryStream(Encoding.UTF8.GetBytes(exportUnit.ToPrettyString()))
                );
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to export the unit.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to export the unit."));
            }
        }

        [HttpGet]
        [Route("reload")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> Reload()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                _logger.Log(LogLevel.Warning, "Reloading MonitorAgent.");

                // The reload runs on a discarded background task after 100 ms, so the 204 is
                // returned without waiting for it.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                });

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to reload MonitorAgent.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to reload MonitorAgent."));
            }
        }

        [HttpGet]
        [Route("fields")]
        [ResponseType(typeof(UnitFields))]
        public async Task<IHttpActionResult> GetFieldsData()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (_unitDataService.Unit == null)
                {
                    throw new InvalidOperationException("Unable to get the unit fields data.");
                }

                // When the account has no unit fields, the response is 200 with an empty body even
                // though the unit exists.
                var accountUnitFields = _accountService.UnitFields;
                if (accountUnitFields == null)
                {
                    return Ok();
                }

                // A new copy is returned, leaving the account's object untouched, and a non-null
                // override takes the place of the stored expiration; for example, a null
                // OverrideWarrantyExpiration keeps WarrantyExpiration.
                return Ok(
                    new UnitFields(accountUnitFields)
                    {
                        WarrantyExpiration = accountUnitFields.OverrideWarrantyExpiration ?? accountUnitFields.WarrantyExpiration,
                        ApplianceDefenseExpiration = accountUnitFields.OverrideApplianceDefenseExpiration ?? accountUnitFields.ApplianceDefenseExpiration
                    });
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the unit fields data.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the unit fields data."));
            }
        }
    }
}
