/*
 * Detects which of two Intel query paths is available, caches that answer, and turns snapshot data
 * into the program's RaidArray and Disk models. ControllerExists probes once on first read through
 * CheckControllerExists, which tries PsiClientWrapper before SDMSnapshotPowerShell64 and records
 * which one answered in is64BitDriver. GetRaidArrays and GetDisks first check ControllerExists,
 * then either hand the whole job to the 64-bit path or open a PsiClientWrapper snapshot, walk its
 * collections and map native states and RAID type strings through the three Map methods. SMART
 * attributes come back as an empty list, and FindPsiClientDll works apart from the cached state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Raid.Intel;

namespace Valrator.Libraries.Monitoring.Raid
{
    /// <summary>
    /// Polling interface for Intel RAID arrays, using the 32-bit PSIClient.dll driver or the 64-bit RST packaging.
    /// </summary>
    public class IntelRaidInterface : IRaidInterface
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();
        /// <summary>
        /// Set only inside CheckControllerExists; until that runs, the default false selects the
        /// PsiClientWrapper path.
        /// </summary>
        private static bool is64BitDriver = false;

        /// <summary>
        /// Null means not yet probed; once set, every later read of ControllerExists returns this
        /// cached answer without probing again.
        /// </summary>
        private static bool? controllerExists = null;

        public static bool ControllerExists
        {
            get
            {
                if (!controllerExists.HasValue)
                {
                    // Calling CheckControllerExists directly re-runs the probe and updates
                    // is64BitDriver but leaves this cached value unchanged.
                    controllerExists = CheckControllerExists();
                }
                return controllerExists.Value;
            }
        }

        public static bool CheckControllerExists()
        {
            try
            {
                log.Log(LogLevel.Debug, "Checking Intel RAID controller exists...");

                // Order matters: if both drivers would initialise, the PsiClientWrapper path wins
                // and is64BitDriver stays false.
                if (PsiClientWrapper.Init())
                {
                    is64BitDriver = false;
                    return true;
                }
                else if (SDMSnapshotPowerShell64.Init())
                {
                    is64BitDriver = true;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Reached when both Init calls return false or either throws, since the empty catch
            // swallows any exception as "no controller".
            return false;
        }

        /// <summary>
        /// Both interface members forward to the statics, so every instance shares one probe result
        /// and one driver choice.
        /// </summary>
        bool IRaidInterface.ControllerExists => ControllerExists;

        bool IRaidInterface.CheckControllerExists() => CheckControllerExists();

        /// <summary>
        /// Using new Intel RST 64-bit packaging forces us to use different methods to query data
        /// </summary>
        public static bool Is64BitDriver { get { return is64BitDriver; } }

        public List<RaidArray> GetRaidArrays()
        {
            // No controller yields an empty list rather than null.
            if (!ControllerExists)
                return new List<RaidArray>();

            // The 64-bit path returns its own list, so none of the mapping below applies to it.
            if (Is64BitDriver)
                return Intel.SDMSnapshotPowerShell64.GetRaidArrays();

            var alist = new List<RaidArray>();
            using (var snapshot = PsiClientWrapper.SDMSnapshot())
            {
                // Version entries are found by Component name; a missing entry gives null through
                // the ?. operator.
                var rst = snapshot.VersionCollection.FirstOrDefault(v => v.Component.Equals("Library"))?.VersionString;
                var driver = snapshot.VersionCollection.FirstOrDefault(v => v.Component.Equals("Driver"))?.VersionString;
                // Example: driver "1.2" and library "3.4" give " [Driver: v1.2 - RST: v3.4]"; only
                // driver gives " [Driver: v1.2]"; only library gives " [RST: v3.4]"; neither gives
                // an empty suffix.
                var rstVersion =
                    (!string.IsNullOrEmpty(driver) ? (!string.IsNullOrEmpty(rst) ? " [Driver: v" + driver + " - RST: v" + rst + "]" : " [Driver: v" + driver + "]") : (!string.IsNullOrEmpty(rst) ? " [RST: v" + rst + "]" : string.Empty));

                // One RaidArray is produced per volume, matched to its array by the Array field;
                // an array with no volumes adds nothing.
                foreach (var array in snapshot.ArrayCollection.ToList())
                {
                    foreach (var volume in snapshot.VolumeCollection.Where(v => v.Array == array.Array).ToList())
                    {
                        // The volume name serves as both key and name, and every entry gets the
                        // same label: the first controller's name plus the version suffix.
                        var raidArray = new RaidArray
                        {
                            RaidArrayKey = volume.Volume,
                            Name = volume.Volume,
                            Status = MapRaidArrayStatus(volume.State),
                            StatusMessage = volume.State.ToString(),
                            Controller = snapshot.ControllerCollection[0].Controller + rstVersion,
                            Type = MapRaidArrayType(volume.RaidType),
                            Capacity = (long)volume.TotalSize
                        };

                        alist.Add(raidArray);
                    }
                }

                return alist;
            }
        }


        public List<Disk> GetDisks()
        {
            if (!ControllerExists)
                return new List<Disk>();

            if (Is64BitDriver)
                return Intel.SDMSnapshotPowerShell64.GetDisks();

            int count = 0;
            var alist = new List<Disk>();
            using (var snapshot = PsiClientWrapper.SDMSnapshot())
            {
                // Only disks whose usage is ArrayMember are reported; other disks are skipped.
                foreach (var arrayDisk in snapshot.DiskCollection.Where(d => d.Usage == DiskUsageDomain.ArrayMember).ToList())
                {
                    // Single throws if no end device, or more than one, has the matching DeviceID.
                    var device = snapshot.EndDeviceCollection.Single(d => d.DeviceID == arrayDisk.DeviceID);
                    // On an ATxTowerWorkstation every Bay is 0; otherwise bays count 1, 2, 3 in
                    // DiskCollection order. DiskKey and Name may be null, while ModelName,
                    // SerialNumber and Firmware fall back to empty strings.
                    var disk = new Disk
                    {
                        DiskKey = device.SerialNumber?.Trim(),
                        Name = device.Model?.Trim(),
                        Status = MapDiskStatus(arrayDisk.State),
                        StatusMessage = arrayDisk.State.ToString(),
                        Bay = (UnitUtility.GetUnitType() == UnitType.ATxTowerWorkstation ? 0 : ++count),
                        Type = DiskType.Hdd,
                        Capacity = (long)arrayDisk.TotalSize,
                        ModelName = device.Model?.Trim() ?? string.Empty,
                        SerialNumber = device.SerialNumber?.Trim() ?? string.Empty,
                        Firmware = device.FirmwareVersion?.Trim() ?? string.Empty
                    };

                    alist.Add(disk);
                }

                return alist;
            }
        }

        public List<SmartAttribute> GetSmartAttributes(Disk disk)
        {
            // The disk argument is not read; the result is always empty.
            return new List<SmartAttribute>();
        }

        /// <summary>
        /// Deep search for the PSIClient.dll - because their Swiss Cheese installer puts it somewhere that is not predictable!
        /// </summary>
        /// <returns>all paths of "PSIClient.dll" found on this system, or an empty array if not found</returns>
        public static string[] FindPsiClientDll()
        {
            var searchRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Intel");

            string[] files = new string[0];

            if (Directory.Exists(searchRoot))
            {
                // Recursive search returns every match under the root, not just the first.
                files = Directory.GetFiles(searchRoot, "PSIClient.dll", SearchOption.AllDirectories);
            }
            // else - try another way
            if (files.Length == 0)
            {
                // Runs only when the first search found nothing; for example "C:\Program Files
                // (x86)\Intel" becomes "C:\Program Files\Intel", while a path without " (x86)" is
                // simply searched again.
                searchRoot = searchRoot.Replace(" (x86)", "");
                if (Directory.Exists(searchRoot))
                {
                    files = Directory.GetFiles(searchRoot, "PSIClient.dll", SearchOption.AllDirectories);
                }
            }

            return files;
        }

        internal static RaidArrayStatus MapRaidArrayStatus(VolumeStateDomain volumeStatus)
        {
            // Initializing and Verifying count as healthy, Degraded as Error, VerifyAndFix with
            // Rebuilding, and any unlisted state as Normal.
            switch (volumeStatus)
            {
                case VolumeStateDomain.Normal:
                case VolumeStateDomain.Initializing:
                case VolumeStateDomain.Verifying:
                    return RaidArrayStatus.Normal;
                case VolumeStateDomain.Degraded:
                    return RaidArrayStatus.Error;
                case VolumeStateDomain.VerifyAndFix:
                case VolumeStateDomain.Rebuilding:
                    return RaidArrayStatus.Rebuilding;
                case VolumeStateDomain.Failed:
                case VolumeStateDomain.NonRedundantVolumeFailedDisk:
                    return RaidArrayStatus.Broken;
                case VolumeStateDomain.UnknownMigrationType:
                default:
                    return RaidArrayStatus.Normal;
            }
        }

        /// <summary>
        /// Map the disk's status to our enum
        /// </summary>
        internal static DiskStatus MapDiskStatus(DiskStateDomain diskStatus)
        {
            // Unknown counts as OK, and any state not listed falls through to OK below.
            switch (diskStatus)
            {
                case DiskStateDomain.Normal:
                case DiskStateDomain.Accelerated:
                case DiskStateDomain.Unknown:
                    return DiskStatus.OK;

                case DiskStateDomain.SmartEventTriggered:
                case DiskStateDomain.ConfigIsUprev:
                case DiskStateDomain.Locked:
                case DiskStateDomain.Failed:
                case DiskStateDomain.Offline:
                    return DiskStatus.Failed;

                case DiskStateDomain.ManualOffline:
                case DiskStateDomain.Missing:
                    return DiskStatus.Missing;
            }

            return DiskStatus.OK;
        }

        internal static RaidArrayType MapRaidArrayType(string raidType)
        {
            switch (raidType)
            {
                // Only these four exact strings are recognised. Any other RAID type, including a
                // different suffix, maps to Unknown.
                case "RAID0_000": return RaidArrayType.Raid0;
                case "RAID1_000": return RaidArrayType.Raid1;
                case "RAID5_000": return RaidArrayType.Raid5;
                case "RAID10_000": return RaidArrayType.Raid10;
            }
            return RaidArrayType.Unknown;
        }
    }
}
