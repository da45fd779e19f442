/*
 * Serves api/license: reading, uploading and deleting the license held by the license service,
 * each after awaiting EnsureMonitorAgentIsReadyAsync. Reads add validation results and a count of
 * licensed ports from the unit data model. Uploads are validated before they are stored, and
 * delete stores null. Unexpected failures are logged and returned as HTTP 500 with a fixed message
 * that omits exception details.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Licensing;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Text;

namespace Valrator.Monitor.MonitorApi.Controllers
{
	[Authorize]
	[RoutePrefix("api/license")]
	public class LicenseController : MonitorApiController
	{
		private readonly IUnitDataService _unitDataService;
		private readonly ILicenseService _licenseService;

		public LicenseController(
			Logger logger,
			IAppStateService appStateService,
			IUnitDataService unitDataService,
			ILicenseService licenseService) : base(logger, appStateService)
		{
			this._unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
			this._licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
		}

		#region Get License
		/// <summary>
		/// Returns 204 when no license file is stored, and fills Errors only for an invalid
		/// license. LicensedPorts adds the ports of the switch and of each EndpointDefender whose
		/// IsLicensed is true, with null counting as unlicensed. Example: a licensed 24-port
		/// switch, a licensed 8-port device and an 8-port device with IsLicensed null give 32.
		/// </summary>
		[HttpGet]
		[Route("")]
		[ResponseType(typeof(GetLicenseDto))]
		public async Task<IHttpActionResult> GetLicense()
		{
			try
			{
				await this.EnsureMonitorAgentIsReadyAsync();

				if (this._licenseService.LicenseFile == null)
				{
					return StatusCode(HttpStatusCode.NoContent);
				}
				
				GetLicenseDto getLicenseDto = new GetLicenseDto()
				{
					License = this._licenseService.LicenseFile?.License
				};

				getLicenseDto.Valid = this._licenseService.Validate(out IList<string> errors);

				if (!getLicenseDto.Valid)
				{
					getLicenseDto.Errors = errors; 
				}

				getLicenseDto.LicensedPorts = 0;

				if (this._unitDataService.Unit.Switch?.IsLicensed == true)
				{
					getLicenseDto.LicensedPorts += this._unitDataService.Unit.Switch.Ports;
				}
					
				foreach (Libraries.Model.EndpointDefender endpointDefender in this._unitDataService.Unit.EndpointDefenders)
				{
					if (endpointDefender.IsLicensed == true)
					{
						getLicenseDto.LicensedPorts += endpointDefender.Ports;
					}
				}

				return Ok(getLicenseDto);
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to get the license.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(
					HttpStatusCode.InternalServerError,
					$"Unable to get the license."));
			}
		}


		#endregion

		#region Set License

		/// <summary>
		/// Expects a multipart upload with one part named license whose file name ends in .lic. The
		/// comparisons include the surrounding quotes because the header values carry them.
		/// </summary>
		[HttpPut]
		[Route("")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> SetLicense()
		{
			try
			{
				await this.EnsureMonitorAgentIsReadyAsync();

				if (!this.Request.Content.IsMimeMultipartContent())
				{
					throw new InvalidOperationException("Invalid license file.");
				}

				MultipartMemoryStreamProvider provider = new MultipartMemoryStreamProvider();
				await this.Request.Content.ReadAsMultipartAsync(provider);

				// SingleOrDefault throws when two parts match, and a part without
				// Content-Disposition throws too. Like the InvalidOperationExceptions thrown here,
				// these land in the catch and give HTTP 500, not 400.
				HttpContent content = provider.Contents.SingleOrDefault(c =>
					c.Headers.ContentDisposition.Name == "\"license\"" &&
					c.Headers.ContentDisposition.FileName.EndsWith(".lic\""));

				if (content == null)
				{
					throw new InvalidOperationException("Invalid license file.");
				}

				byte[] buffer = await content.ReadAsByteArrayAsync();
				// The bytes are decoded as UTF-8 and validated before SetLicenseFile, so a
				// rejected file never replaces the stored one. Its errors become a 400 with the
				// messages joined by spaces.
				LicenseFile licenseFile = LicenseFile.Deserialize(
					Encoding.UTF8.GetString(buffer));

				if (this._licenseService.Validate(licenseFile, out IList<string> errors))
				{
					this._licenseService.SetLicenseFile(licenseFile);
				}
				else
				{
					return base.BadRequest($"Unable to set the license. {string.Join(" ", errors)}");
				}

				return StatusCode(HttpStatusCode.NoContent);
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to set the license.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					$"Unable to set the license."));
			}
		}

		#endregion

		#region Delete License

		[HttpDelete]
		[Route("")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> RemoveLicense()
		{
			try
			{
				await this.EnsureMonitorAgentIsReadyAsync();

				// Storing null removes the license, and GetLicense then answers 204.
				this._licenseService.SetLicenseFile(null);

				return StatusCode(HttpStatusCode.NoContent);
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to delete the license.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					$"Unable to remove the license."));
			}
		}

		#endregion
	}
}
