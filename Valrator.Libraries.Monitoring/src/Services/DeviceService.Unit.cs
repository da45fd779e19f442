/*
 * Builds a fresh Unit snapshot of the local machine on each call by combining identity fields from
 * the unit key service with WMI queries, file checks and the device, endpoint defender, SNMP and
 * scan services. The previous snapshot, oldUnit, is handed to the power supply, switch, endpoint
 * defender and SNMP lookups and supplies the update list when no scan is due. Steps run in
 * sequence, and the awaited ones pass the cancellation token along. Which hardware and network
 * sections are filled depends on the unit type and switch type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {
        /// <summary>
        /// Returns a new Unit each time and never changes oldUnit; oldUnit may be null, and the
        /// update fallback handles that case.
        /// </summary>
        public async Task<Unit> GetUnitAsync(Unit oldUnit, CancellationToken cancelToken)
        {
            var unit = new Unit
            {
                UnitKey = _unitKeyService.UnitKey,
                Type = _unitKeyService.UnitType,
                Manufacturer = _unitKeyService.Manufacturer,
                ModelName = _unitKeyService.ModelName,
                SerialNumber = _unitKeyService.SerialNumber,
                ManufactureTimestamp = _unitKeyService.ManufactureTimestamp,
                SwitchType = _unitKeyService.SwitchType
            };
            // Servers are named after their host name; other types get "serial (model)", for
            // example "ABC123 (M1)".
            unit.Name = _unitKeyService.UnitType == UnitType.Server ? Dns.GetHostName() : _unitKeyService.SerialNumber + " (" + _unitKeyService.ModelName + ")";
            // A unit reports Online only while reporting is enabled in the monitoring settings;
            // otherwise it reports Standby.
            unit.Status = _settingsService.MonitoringSettings.ReportingEnabled ? UnitStatus.Online : UnitStatus.Standby;
            unit.Monitor = GetMonitorVersion();
            unit.WindowsImage = GetWindowsImageVersion();
            unit.SetupWizard = GetSetupWizardVersion();
            var propertyList = WmiUtility.GetWmiProperties("Win32_OperatingSystem");
            var propertyDict = propertyList.ToDictionary(p => p.Name);
            unit.MachineName = Dns.GetHostName();
            // Trim removes the trailing space when the second part renders empty.
            unit.OperatingSystem = $"{propertyDict["Caption"]} {propertyDict["CSDVersion"]}".Trim();
            unit.TimeZone = TimeZoneInfo.Local.Id;
            // For every type except Kiosk and Server, this replaces the manufacture timestamp
            // taken from the unit key service above.
            if (unit.Type != UnitType.Kiosk && unit.Type != UnitType.Server)
            {
                unit.ManufactureTimestamp = UnitUtility.GetManufactureTimestamp();
            }
            // WMI returns CIM datetime strings; these are converted to local DateTime values,
            // wrapped with the local offset and stored as UTC.
            unit.AssemblyTimestamp = new DateTimeOffset(ManagementDateTimeConverter.ToDateTime(propertyDict["InstallDate"].ToString())).UtcDateTime;
            unit.LastBoot = new DateTimeOffset(ManagementDateTimeConverter.ToDateTime(propertyDict["LastBootUpTime"].ToString())).UtcDateTime;
            unit.Bios = (string)WmiUtility.GetWmiProperty("Win32_BIOS", "Name").Value;
            var oemStrings = (string[])WmiUtility.GetWmiProperty("Win32_ComputerSystem", "OEMStringArray").Value;
            // OemStrings stays at its default unless the array is non-null and non-empty; entries
            // are joined with commas.
            if ((oemStrings != null) && oemStrings.Any())
            {
                unit.OemStrings = string.Join(",", oemStrings);
            }
            unit.Vms = GetInstalledVms();
            unit.DotNetVersion = GetDotNetVersion();
            unit.HasCylance = System.IO.File.Exists(@"C:\Program Files\Cylance\Desktop\CylanceSvc.exe");
            if (unit.Type == UnitType.Lincoln || unit.Type == UnitType.Abraham)
            {
                unit.ServiceTag = _unitKeyService.DellServiceTag;
            }
            // Each cast expects the helper to return a concrete List; any other sequence type
            // throws InvalidCastException.
            unit.Processors = (List<Processor>)GetProcessors();
            unit.Memory = GetMemory();
            unit.PowerSupplies = (List<PowerSupply>)GetPowerSupplies(oldUnit);
            unit.Gpus = (List<Gpu>)GetGpus();
            unit.Disks = (List<Disk>)GetDisks();
            unit.RaidArrays = (List<RaidArray>)GetRaidArrays();
            unit.Volumes = (List<Volume>)GetVolumes();
            // Only non-server units get uplink and SFP data, and the switch is queried only when
            // it is managed; servers list generic NICs instead.
            if (unit.Type != UnitType.Server)
            {
                unit.Uplink1 = GetUplink1(unit.Type, unit.SwitchType);
                unit.Uplink2 = GetUplink2(unit.Type);
                unit.Uplink2Fiber = GetUplink2Fiber(unit.Type);
                unit.Sfp1 = GetSfp1(unit.Type);
                unit.Sfp2 = GetSfp2(unit.Type);
                if (unit.SwitchType != SwitchType.Unmanaged)
                {
                    unit.Switch = await GetSwitchAsync(oldUnit, cancelToken);
                }
            }
            else
            {
                unit.Nics = (List<Nic>)GetGenericNics();
            }
            unit.EndpointDefenders = (List<EndpointDefender>)await _endpointDefenderService.GetEndpointDefendersAsync(oldUnit, unit.SerialNumber, cancelToken);
            unit.SnmpDevices = (List<SnmpDevice>)await _snmpDeviceService.GetSnmpDevicesAsync(oldUnit, unit.SerialNumber, cancelToken);
            // A version string such as "10.0.19045" gives Major 10, which enables PowerShell and
            // malware detection.
            var version = new Version((propertyDict["Version"].Value).ToString());
            if (version.Major >= 10)
            {
                unit.PowershellVersion = GetPowershellVersion();
                // ProductType 1 is a workstation, so Security Center is read; servers and domain
                // controllers use Defender, wrapped in a list only when it is found.
                if (Convert.ToInt32(propertyDict["ProductType"].Value.ToString()) == 1)
                {
                    unit.MalwareProtections = GetWindowsSecurityCenterProtections();
                }
                else
                {
                    var malwareProtection = GetWindowsDefenderProtection(unit.UnitKey);
                    if (malwareProtection != null)
                    {
                        unit.MalwareProtections = new List<MalwareProtection>
                        {
                            malwareProtection
                        };
                    }
                }
            }
            else
            {
                _logger.Log(LogLevel.Warning, $"Powershell/Malware detection disabled. Found Windows version ${version}");
            }
            unit.VmsServices = (List<VmsService>)GetVmsServices();
            var lastScan = _scanService.LastScan;
            var nextScan = lastScan.Add(_scanService.ScanInterval);
            // Updates carry over from the previous snapshot as a copy, or start empty; for
            // example, with a last scan at 08:00 and a 6-hour interval, a new scan runs only after
            // 14:00.
            unit.Updates = oldUnit?.Updates?.ToList() ?? new List<Update>();
            if (DateTime.Now > nextScan)
            {
                var updates = await _scanService.ScanForWindowsUpdatesAsync(cancelToken);
                unit.Updates = updates.ToList();
                _logger.Log(LogLevel.Information, $"Sending ({updates.Count}) updates to server");
            }
            // This timestamp is set last, after every query has finished.
            unit.UpdateTimestamp = DateTime.UtcNow;
            return unit;
        }
    }
}
