/*
 * Implements IRaidInterface on top of MvsetupWrapper, turning its string-keyed property
 * dictionaries into RaidArray, Disk and SmartAttribute model objects. Controller presence is
 * probed once and cached in a static field shared by all instances. Both list methods return empty
 * lists when no controller is present. A property key missing from the wrapper's dictionaries
 * surfaces as KeyNotFoundException from the mapping lambdas.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Monitoring.Raid
{
    public class BossRaidInterface : IRaidInterface
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();
        /// <summary>
        /// Null until ControllerExists is first read; after that it holds the probe result for the
        /// life of the process. Calling CheckControllerExists directly does not update it.
        /// </summary>
        private static bool? controllerExists = null;

        public static bool ControllerExists
        {
            get
            {
                // The assignment expression stores the probe result and yields it in one step, so
                // later reads skip the probe.
                return controllerExists ?? (bool)(controllerExists = CheckControllerExists());
            }
        }

        public static bool CheckControllerExists()
        {
            return MvsetupWrapper.IsControllerPresent();
        }

        bool IRaidInterface.ControllerExists => ControllerExists;
        bool IRaidInterface.CheckControllerExists() => CheckControllerExists();

        public BossRaidInterface()
        {
        }

        public List<RaidArray> GetRaidArrays()
        {
            if (!ControllerExists)
                return new List<RaidArray>();

            var contInfo = MvsetupWrapper.GetControllerInfo();

            // Each logical device becomes one array. When BGA progress is present, it is used both
            // to choose Rebuilding over Degraded and as the status message in place of the plain
            // status.
            var arrays = MvsetupWrapper.GetLogicalDeviceInfo().Values.Select(props => new RaidArray()
            {
                RaidArrayKey = props["name"],
                Name = props["name"],
                Status = MapRaidArrayStatus(props["status"], props.ContainsKey("BGA progress") ? props["BGA progress"] : string.Empty),
                StatusMessage = props.ContainsKey("BGA progress") ? props["BGA progress"] : props["status"],
                Controller = $"BOSS-S1 [FW: {contInfo["Firmware version"]}]",
                Type = MapRaidArrayType(props["RAID mode"]),
                Capacity = ConvertCapacity(props["size"]),
            }).ToList();

            return arrays;
        }

        public List<Disk> GetDisks()
        {
            if (!ControllerExists)
                return new List<Disk>();

            // Disks are reported only while at least one logical device exists.
            if (!MvsetupWrapper.GetLogicalDeviceInfo().Any())
                return new List<Disk>();

            // Bay is derived as -1 - id, so id 0 maps to -1 and id 1 to -2. GetSmartAttributes
            // passes that Bay value back to the wrapper unchanged.
            var disks = MvsetupWrapper.GetPhysicalDeviceInfo().Values.Select(props => new Disk()
            {
                DiskKey = props["Serial"],
                Name = props["model"],
                Status = DiskStatus.OK,
                StatusMessage = string.Empty,
                Bay = - 1 - int.Parse(props["id"]),
                Type = DiskType.SATA,
                Capacity = ConvertCapacity(props["Size"]),
                ModelName = props["model"],
                SerialNumber = props["Serial"],
                Firmware = props["Firmware version"],
            }).ToList();

            return disks;
        }

        public List<SmartAttribute> GetSmartAttributes(Disk disk)
        {
            return MvsetupWrapper.GetSmartAttributes(disk.Bay);
        }

        #region Private

        /// <summary>
        /// Expects "&lt;number&gt; &lt;unit&gt;" separated by a space. The number is parsed with
        /// the invariant culture, so "1.5 G" gives 1.5 × 1024³ = 1610612736 on any locale. An
        /// unrecognised unit returns the number itself, truncated to a whole value.
        /// </summary>
        private long ConvertCapacity(string size)
        {
            string[] parts = size.Split(' ');
            double value = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            string unit = parts[1];

            switch (unit)
            {
                case "K":
                    return (long)(value * 1024);
                case "M":
                    return (long)(value * 1024 * 1024);
                case "G":
                    return (long)(value * 1024 * 1024 * 1024);
                case "T":
                    return (long)(value * 1024 * 1024 * 1024 * 1024);
                default:
                    return (long)value;
            }
        }

        private RaidArrayStatus MapRaidArrayStatus(string arrayStatus, string bgaProgress)
        {
            // ArrayStatus: functional, degraded
            // BGA progress: vacant, functional, rebuilding, verifying

            switch (arrayStatus)
            {
                case "functional":
                    return RaidArrayStatus.Normal;

                case "degraded":
                    // Only a degraded array whose BGA progress contains "rebuilding" counts as
                    // Rebuilding; a degraded array with any other progress text stays Degraded.
                    if (bgaProgress.Contains("rebuilding"))
                        return RaidArrayStatus.Rebuilding;

                    return RaidArrayStatus.Degraded;
            }

            // Any status other than functional or degraded, such as offline or failed, is a state
            // this map does not name, so it is reported as Error.
            return RaidArrayStatus.Error;
        }

        private RaidArrayType MapRaidArrayType(string raidType)
        {
            // Matching is exact and case-sensitive, so any other spelling, such as "RAID 1", maps
            // to Unknown.
            switch(raidType)
            {
                case "RAID0": 
                    return RaidArrayType.Raid0;
                case "RAID1":
                    return RaidArrayType.Raid1;
                case "RAID5":
                    return RaidArrayType.Raid5;
                case "RAID6":
                    return RaidArrayType.Raid6;
                case "RAID10":
                    return RaidArrayType.Raid10;
            }

            return RaidArrayType.Unknown;
        }

        #endregion Private
    }
}
