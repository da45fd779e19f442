using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using Valrator.Libraries.Powershell;

namespace Valrator.Libraries.Monitoring.Raid.Intel
{
    /// <summary>
    /// The 64-bit Intel RST packaging: its PSIClient assembly loads only into a 64-bit process, so
    /// a 64-bit PowerShell takes the snapshot and hands it back as JSON.
    /// </summary>
    public static class SDMSnapshotPowerShell64
    {
        /// <summary>
        /// The @() wrappers keep one-item collections as JSON arrays. Enum fields are turned into
        /// strings so the JSON carries names. A missing PSIClient.dll returns $null.
        /// </summary>
        private const string SnapshotScript = @"
$dll = Get-ChildItem -Path (Join-Path $env:ProgramFiles 'Intel') -Filter PSIClient.dll -Recurse -ErrorAction SilentlyContinue | Select-Object -First 1
if ($dll -eq $null) {
	return $null
}
$assembly = [System.Reflection.Assembly]::LoadFrom($dll.FullName)
$type = $assembly.GetTypes() | Where-Object { $_.Name -eq 'SDMSnapshot' } | Select-Object -First 1
$snapshot = [Activator]::CreateInstance($type)
$result = [PSCustomObject] @{
	VersionCollection = @($snapshot.VersionCollection | Select-Object Component, VersionString)
	ArrayCollection = @($snapshot.ArrayCollection | Select-Object @{ n = 'Array'; e = { ""$($_.Array)"" } })
	VolumeCollection = @($snapshot.VolumeCollection | Select-Object @{ n = 'Array'; e = { ""$($_.Array)"" } }, Volume, @{ n = 'State'; e = { ""$($_.State)"" } }, RaidType, TotalSize)
	ControllerCollection = @($snapshot.ControllerCollection | Select-Object Controller)
	DiskCollection = @($snapshot.DiskCollection | Select-Object DeviceID, @{ n = 'Usage'; e = { ""$($_.Usage)"" } }, @{ n = 'State'; e = { ""$($_.State)"" } }, TotalSize)
	EndDeviceCollection = @($snapshot.EndDeviceCollection | Select-Object DeviceID, SerialNumber, Model, FirmwareVersion)
}
return $result | ConvertTo-Json -Depth 3 -Compress
";

        /// <summary>
        /// True only when a snapshot came back; every call runs PowerShell again.
        /// </summary>
        public static bool Init()
        {
            return TakeSnapshot() != null;
        }

        /// <summary>
        /// Takes a fresh snapshot on every call. A failure gives an empty list, the same as having
        /// no volumes.
        /// </summary>
        public static List<RaidArray> GetRaidArrays()
        {
            var snapshot = TakeSnapshot();
            if (snapshot == null)
                return new List<RaidArray>();

            // Every volume gets the first controller's name, or null when the snapshot has no
            // controllers.
            return snapshot.VolumeCollection.Select(volume => new RaidArray
            {
                RaidArrayKey = volume.Volume,
                Name = volume.Volume,
                Status = IntelRaidInterface.MapRaidArrayStatus(volume.State),
                StatusMessage = volume.State.ToString(),
                Controller = snapshot.ControllerCollection.FirstOrDefault()?.Controller,
                Type = IntelRaidInterface.MapRaidArrayType(volume.RaidType),
                Capacity = (long)volume.TotalSize
            }).ToList();
        }

        public static List<Disk> GetDisks()
        {
            var snapshot = TakeSnapshot();
            if (snapshot == null)
                return new List<Disk>();

            // The lambda increments count, numbering bays 1, 2, 3 in DiskCollection order; ToList
            // runs the query once.
            int count = 0;
            return snapshot.DiskCollection.Where(d => d.Usage == DiskUsageDomain.ArrayMember).Select(arrayDisk =>
            {
                // Single throws when a DeviceID matches no end device or more than one, which
                // fails the whole list.
                var device = snapshot.EndDeviceCollection.Single(d => d.DeviceID == arrayDisk.DeviceID);
                return new Disk
                {
                    DiskKey = device.SerialNumber?.Trim(),
                    Name = device.Model?.Trim(),
                    Status = IntelRaidInterface.MapDiskStatus(arrayDisk.State),
                    StatusMessage = arrayDisk.State.ToString(),
                    Bay = ++count,
                    Type = DiskType.Hdd,
                    Capacity = (long)arrayDisk.TotalSize,
                    ModelName = device.Model?.Trim() ?? string.Empty,
                    SerialNumber = device.SerialNumber?.Trim() ?? string.Empty,
                    Firmware = device.FirmwareVersion?.Trim() ?? string.Empty
                };
            }).ToList();
        }

        /// <summary>
        /// Null when PowerShell fails or no RST client is installed.
        /// </summary>
        private static RstSnapshot TakeSnapshot()
        {
            // A null result or an error result gives null.
            var item = PSUtility.Invoke(SnapshotScript, ExecutionType.Script, tryX64: true);
            if (item.Result == null || item.Result.Error)
                return null;

            // When the script returns $null there is no JSON text, and the method returns null.
            var json = item.Result.Output?.FirstOrDefault()?.ToString();
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<RstSnapshot>(json);
        }
    }
}
