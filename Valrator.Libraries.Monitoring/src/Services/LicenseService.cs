using Valrator.Libraries.Core.Licensing;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.WebApi.SinkApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Holds this unit's license file (License.json) and validates it. The pipeline step fetches
    /// the unit's license from the sink API and installs it when it is new and valid.
    /// </summary>
    public class LicenseService : UnitPipelineServiceModelBase, ILicenseService
    {
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly ISinkApiClientService _sinkApiClientService;

        private LicenseFile _licenseFile;

        public LicenseService(Logger logger, IUnitKeyService unitKeyService, ISettingsService settingsService, ISinkApiClientService sinkApiClientService)
            : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));

            try
            {
                LicenseFile = _settingsService.Load<LicenseFile>(SettingsService.LicenseFile);
                if (LicenseFile != null)
                {
                    _logger.Log(LogLevel.Information, $"Loaded license: {LicenseFile.License}");
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, "Unable to load the license from file: " + ex.Message);
            }
        }

        public LicenseFile LicenseFile
        {
            get => _licenseFile;
            private set => SetProperty(ref _licenseFile, value);
        }

        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");

            if (!unitPipelineData.MonitoringSettings.ReportingEnabled)
            {
                _logger.Log(LogLevel.Debug, "Monitor reporting disabled. Skipping " + PipelineStepName + " pipeline step.");
                return unitPipelineData;
            }

            return await RunPipelineStepAsync(async (upd, ct) =>
            {
                try
                {
                    var licenseFile = await _sinkApiClientService.CallApiAsync<LicenseApiClient, LicenseFile>(
                        client => client.GetLicenseAsync(_unitKeyService.UnitKey, ct), ct).ConfigureAwait(false);

                    // Only a license that differs from the installed one and passes validation
                    // replaces it.
                    if (licenseFile != null && (LicenseFile == null || LicenseFile.Serialize(licenseFile) != LicenseFile.Serialize(LicenseFile)))
                    {
                        if (Validate(licenseFile, out var errors))
                        {
                            SetLicenseFile(licenseFile);
                        }
                        else
                        {
                            _logger.Log(LogLevel.Warning, "Ignoring the license from the SinkApi. " + string.Join(" ", errors));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // No license from the SinkApi leaves the installed one in place.
                    _logger.Log(LogLevel.Debug, "Unable to get the license from the SinkApi: " + ex.Message);
                }

                return upd;
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        public bool Validate() => Validate(LicenseFile, out _);

        public bool Validate(out IList<string> errors) => Validate(LicenseFile, out errors);

        public bool Validate(LicenseFile licenseFile) => Validate(licenseFile, out _);

        /// <summary>
        /// A license is valid when it is signed by the manufacturer (LicenseFile.Verify, with a
        /// certificate issued to the manufacturer that chains to a trusted root), issued for this
        /// unit's serial number and model, not expired, and includes the Monitor feature. Every
        /// failed check adds its own error.
        /// </summary>
        public bool Validate(LicenseFile licenseFile, out IList<string> errors)
        {
            errors = new List<string>();
            if (licenseFile?.License == null || licenseFile.Signature == null)
            {
                errors.Add("There is no license.");
                return false;
            }

            var license = licenseFile.License;
            try
            {
                LicenseFile.Verify(licenseFile);
                if (!IsManufacturerCertificate(new X509Certificate2(Convert.FromBase64String(licenseFile.Signature.Certificate)), license.Manufacturer))
                {
                    errors.Add("The license is not signed by " + Manufacturers.ValratorTechnologiesInc + ".");
                }
            }
            catch (Exception ex)
            {
                errors.Add("The license signature is not valid: " + ex.Message);
            }

            if (license.Manufacturer != Manufacturers.ValratorTechnologiesInc)
            {
                errors.Add("The license is not issued by " + Manufacturers.ValratorTechnologiesInc + ".");
            }

            if (!Names(license.SerialNumber, license.Serials).Contains(_unitKeyService.SerialNumber ?? string.Empty, StringComparer.OrdinalIgnoreCase))
            {
                errors.Add($"The license is not issued for this unit's serial number ({_unitKeyService.SerialNumber}).");
            }

            // A license that names no model is good for any model.
            var models = Names(license.ModelName, license.Models);
            if (models.Any() && !models.Contains(_unitKeyService.ModelName ?? string.Empty, StringComparer.OrdinalIgnoreCase))
            {
                errors.Add($"The license is not issued for this unit's model ({_unitKeyService.ModelName}).");
            }

            if (license.Expiration.HasValue && license.Expiration.Value <= DateTime.UtcNow)
            {
                errors.Add($"The license expired on {license.Expiration.Value.ToShortDateString()}.");
            }

            if (license.Features?.Contains(Features.Monitor) != true)
            {
                errors.Add("The license does not include the " + Features.Monitor + " feature.");
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Installs the license and saves it to License.json; null removes both.
        /// </summary>
        public void SetLicenseFile(LicenseFile licenseFile)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SetLicenseFile)}: {licenseFile?.License}");

            _settingsService.Save(licenseFile, SettingsService.LicenseFile);
            LicenseFile = licenseFile?.Clone();
        }

        private static List<string> Names(string name, IList<string> names)
        {
            return (names ?? new List<string>()).Concat(new[] { name }).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        /// <summary>
        /// LicenseFile.Verify checks the signature against the certificate the file brings, so the
        /// certificate must also be issued to the manufacturer and chain to a trusted root.
        /// </summary>
        private static bool IsManufacturerCertificate(X509Certificate2 certificate, string manufacturer)
        {
            if (string.IsNullOrEmpty(manufacturer) || certificate.Subject.IndexOf(manufacturer, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }

            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate);
            }
        }
    }
}
