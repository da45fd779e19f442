using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Integration;
using Valrator.Libraries.Monitoring.Raid;
using Valrator.Libraries.Powershell;

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {
        // GetWindowsDefenderProtection and NormalizeUri moved here unchanged from DeviceService.UnitInfo.cs, whose
        // remaining member (SetUnitInfo) belongs to another product and is left out of the build.

        /// <summary>
        /// Returns a result with Unknown statuses whenever Defender cannot be queried. Callers
        /// always get a non-null object keyed by unitKey.
        /// </summary>
        private MalwareProtection GetWindowsDefenderProtection(string unitKey)
        {
            var result = new MalwareProtection();
            result.MalwareProtectionKey = unitKey;
            result.ProtectionStatus = MalwareProtectionStatus.Unknown;
            result.DefinitionStatus = MalwareDefinitionStatus.Unknown;
            result.ProductName = "Windows Defender";
            result.ProductState = string.Empty;
            result.ProductGuid = Guid.Empty.ToString();
            result.ProductTimestamp = string.Empty;

            try
            {
                var sw = Stopwatch.StartNew();

                // The script returns early with success false when the windefend service is not
                // Running. Get-MpComputerStatus is therefore called only on a running service.
                var result2 = PSUtility.Invoke(@"
$response = [PSCustomObject] @{ 
	success = $false
	message = $null
	data = $null
}

$defenderService = Get-Service windefend
if ($defenderService.Status -ne 'Running') {
	$response.message = ""Service is $($defenderService.Status)""
	return $response
}

$defenderOptions = Get-MpComputerStatus 

$data = [PSCustomObject] @{
	AntivirusEnabled = $defenderOptions.AntivirusEnabled
	AntivirusSignatureLastUpdated = $defenderOptions.AntivirusSignatureLastUpdated
	AntimalwareServiceEnabled  = $defenderOptions.AMServiceEnabled 
	AntispywareEnabled = $defenderOptions.AntispywareEnabled
	BehaviorMonitorEnabled = $defenderOptions.BehaviorMonitorEnabled
	OfficeAntivirusEnabled = $defenderOptions.IoavProtectionEnabled
	NISEnabled = $defenderOptions.NISEnabled
	OnAccessProtectionEnabled = $defenderOptions.OnAccessProtectionEnabled
	RealTimeProtectionEnabled = $defenderOptions.RealTimeProtectionEnabled
}

$response.success = $true
$response.data = $data
return $response
");
                // Each early exit logs the elapsed time and keeps the Unknown defaults.
                if (result2.Result.Error)
                {
                    _logger.Log(LogLevel.Warn, $"Windows Defender / Powershell error :: {result2.Result.ConcatExceptionMessages()} ({sw.ElapsedMilliseconds:n0}ms).");
                    sw.Stop();
                    return result;
                }

                var output = result2.Result.Output.FirstOrDefault();
                if (output == null)
                {
                    _logger.Log(LogLevel.Debug, $"Windows Defender: Status Not Available ({sw.ElapsedMilliseconds:n0}ms).");
                    sw.Stop();
                    return result;
                }

                // Convert.ToBoolean(null) returns false, so a missing "success" property is
                // treated like a failed run and the defaults are returned.
                if (!Convert.ToBoolean(output.Properties["success"]?.Value))
                {
                    var message = output.Properties["message"]?.Value ?? "Error getting Windows Defender protection";
                    _logger.Log(LogLevel.Debug, $"Windows Defender: {message} ({sw.ElapsedMilliseconds:n0}ms).");
                    sw.Stop();
                    return result;
                }

                var xdata = output.Properties["data"]?.Value as System.Management.Automation.PSObject;
                if (xdata == null)
                {
                    _logger.Log(LogLevel.Debug, $"Windows Defender: No data returned from Powershell ({sw.ElapsedMilliseconds:n0}ms).");
                    sw.Stop();
                    return result;
                }
                // A null AntivirusEnabled counts as Disabled, so Unknown survives only when the
                // script fails, returns nothing or reports success false.
                result.ProtectionStatus = xdata.Properties["AntivirusEnabled"]?.Value != null && Convert.ToBoolean(xdata.Properties["AntivirusEnabled"].Value)
                    ? MalwareProtectionStatus.Enabled
                    : MalwareProtectionStatus.Disabled;
                result.ProductTimestamp = xdata.Properties["AntivirusSignatureLastUpdated"]?.Value?.ToString() ?? string.Empty;

                _logger.Log(LogLevel.Debug, $"Malware Protection: {result} ({sw.ElapsedMilliseconds:n0}ms).");
                sw.Stop();
                return result;
            }
            catch (Exception e)
            {
                // Exceptions are logged, not rethrown. The default result is returned below.
                _logger.Log(LogLevel.Error, e, $"Error getting Windows Defender protection :: {e.GetExceptionMessages()}).");
            }

            return result;
        }

        internal static string NormalizeUri(string uri)
        {
            return uri?.Trim().Replace("http://", "").Replace("https://", "").TrimEnd('/').ToLower();
        }

        /// <summary>
        /// The RAID controllers present, probed in turn. A vendor library that is not installed
        /// makes its probe throw (DllNotFoundException); that controller kind is then absent.
        /// </summary>
        private IEnumerable<IRaidInterface> GetRaidInterfaces()
        {
            var raidInterfaces = new List<IRaidInterface>();
            foreach (var raidInterface in new IRaidInterface[] { new IntelRaidInterface(), new AdaptecRaidInterface(), new HighpointRaidInterface(), new JMicronRaidInterface(), new BossRaidInterface() })
            {
                try
                {
                    if (raidInterface.ControllerExists)
                    {
                        raidInterfaces.Add(raidInterface);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Trace, $"No {raidInterface.GetType().Name} controller: {ex.Message}");
                }
            }
            return raidInterfaces;
        }

        /// <summary>
        /// Reads the disk's SMART data from the storage driver (root\WMI), whose instances are named
        /// after the disk's PNP device id (other letter case, "_0" appended). A predicted failure
        /// makes the disk a Warning; a disk without SMART data keeps its status.
        /// </summary>
        private void SetDiskStatus(Disk disk, string pnpDeviceId)
        {
            try
            {
                List<WmiProperty> findSmart(string wmiClass) => WmiUtility.GetWmiPropertyDict(@"root\WMI", wmiClass).Values
                    .FirstOrDefault(props => props.Any(p => p.Name == "InstanceName" && (p.Value as string)?.StartsWith(pnpDeviceId, StringComparison.OrdinalIgnoreCase) == true));

                var status = findSmart("MSStorageDriver_FailurePredictStatus");
                var data = findSmart("MSStorageDriver_FailurePredictData");
                var thresholds = findSmart("MSStorageDriver_FailurePredictThresholds");
                if (status == null || data == null || thresholds == null)
                {
                    return;
                }

                var hdd = new HDD(status, data, thresholds);
                disk.SmartData = hdd.Attributes.Values.OrderBy(a => a.Id).ToList();
                if (!hdd.IsOK)
                {
                    disk.Status = DiskStatus.Warning;
                    disk.StatusMessage = "SMART predicts a failure";
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, $"Unable to read the SMART data of disk {disk.Name}.");
            }
        }

        /// <summary>
        /// The logical disks (volumes) on a physical disk, through its partitions, keyed by WMI path.
        /// </summary>
        private Dictionary<string, List<WmiProperty>> GetLogicalOnPhysical(string diskWmiPath)
        {
            var logicalDisks = new Dictionary<string, List<WmiProperty>>();
            foreach (var partition in GetAssociators(diskWmiPath, "Win32_DiskDriveToDiskPartition"))
            {
                foreach (var logicalDisk in GetAssociators(partition.Key, "Win32_LogicalDiskToPartition"))
                {
                    logicalDisks[logicalDisk.Key] = logicalDisk.Value;
                }
            }
            return logicalDisks;
        }

        private static Dictionary<string, List<WmiProperty>> GetAssociators(string wmiPath, string assocClass)
        {
            using (var searcher = new ManagementObjectSearcher($"ASSOCIATORS OF {{{wmiPath}}} WHERE AssocClass = {assocClass}"))
            using (var collection = searcher.Get())
            {
                return collection.Cast<ManagementObject>()
                    .Select(m => m.Properties.Cast<PropertyData>().Select(p => new WmiProperty(m.Path.ClassName, m.Path.RelativePath, p.Name, p.Value)).ToList())
                    .ToDictionary(m => m.First().Path);
            }
        }

        /// <summary>
        /// The agent's version: the monitoring library ships with it under the same version.
        /// </summary>
        private string GetMonitorVersion()
        {
            return ThisAssembly.AssemblyFileVersion;
        }

        private const string ValratorRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Valrator";

        /// <summary>
        /// The version of the Windows image the unit was built with, as the build wrote it; null on
        /// a machine not built from the image.
        /// </summary>
        private string GetWindowsImageVersion()
        {
            return Registry.GetValue(ValratorRegistryKey, "WindowsImage", null) as string;
        }

        /// <summary>
        /// The version of the installed setup wizard; null when it is not installed.
        /// </summary>
        private string GetSetupWizardVersion()
        {
            return Registry.GetValue(ValratorRegistryKey + @"\SetupWizard", "Version", null) as string;
        }

        /// <summary>
        /// The installed video management software ("Name (version)") from the uninstall entries;
        /// null when none is installed.
        /// </summary>
        private string GetInstalledVms()
        {
            using (var uninstall = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                foreach (var name in uninstall?.GetSubKeyNames() ?? new string[0])
                {
                    using (var product = uninstall.OpenSubKey(name))
                    {
                        var displayName = product?.GetValue("DisplayName") as string;
                        if (displayName != null && displayName.StartsWith("Milestone XProtect") && !displayName.Contains("Smart Client"))
                        {
                            return $"{displayName} ({product.GetValue("DisplayVersion")})";
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The installed .NET Framework 4 version, e.g. "4.8.04084".
        /// </summary>
        private string GetDotNetVersion()
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", null) as string;
        }

        /// <summary>
        /// The video management server set up in Milestone.json, read through the Milestone client;
        /// none when no server is set up. A server that cannot be read is listed with its state, and
        /// PostProcessVmsServices then carries its last known details over from oldUnit.
        /// </summary>
        public IList<VmsService> GetVmsServices(Unit oldUnit)
        {
            var vmsServices = new List<VmsService>();
            var configuration = MilestoneConfiguration.Load();
            if (configuration?.Enabled != true)
            {
                return vmsServices;
            }

            MilestoneClient client = null;
            try
            {
                client = new MilestoneClient(configuration);
                var vmsService = client.GetVmsService();
                client.GetVmsServiceState(vmsService);
                vmsServices.Add(vmsService);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, $"Unable to read the VMS service {configuration.ServerUri}.");
                vmsServices.Add(new VmsService
                {
                    ServerUri = configuration.ServerUri,
                    VmsServiceType = VmsServiceType.Milestone,
                    Status = client?.ConnectionStatus == MilestoneClient.ClientConnectionStatus.InvalidCredentials ? VmsServiceStatus.InvalidCredentials : VmsServiceStatus.Offline,
                    StatusMessage = MilestoneClient.Status
                });
            }
            finally
            {
                client?.Dispose();
            }

            PostProcessVmsServices(oldUnit, vmsServices);
            return vmsServices.Where(vms => !string.IsNullOrEmpty(vms.VmsServiceKey)).ToList();
        }
    }
}
