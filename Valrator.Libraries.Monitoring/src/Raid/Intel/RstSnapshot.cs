using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Monitoring.Raid.Intel
{
    /// <summary>
    /// These enums are parsed by member name, so names must match the RST spelling exactly. Their
    /// order and numeric values are not used.
    /// </summary>
    public enum VolumeStateDomain
    {
        Normal,
        Initializing,
        Verifying,
        Degraded,
        VerifyAndFix,
        Rebuilding,
        Failed,
        NonRedundantVolumeFailedDisk,
        UnknownMigrationType,
    }

    public enum DiskStateDomain
    {
        Normal,
        Accelerated,
        Unknown,
        SmartEventTriggered,
        ConfigIsUprev,
        Locked,
        Failed,
        Offline,
        ManualOffline,
        Missing,
    }

    public enum DiskUsageDomain
    {
        Unknown,
        ArrayMember,
        Available,
        Spare,
        PassThrough,
    }

    /// <summary>
    /// One reading of the Intel RST storage manager (SDM): versions, arrays, volumes, controllers,
    /// disks and the end devices behind the disks. The collections are copied, by their names, from
    /// the snapshot object of Intel's PSIClient assembly.
    /// </summary>
    public class RstSnapshot : IDisposable
    {
        /// <summary>
        /// Property names must match those of the source items and the JSON keys, because values
        /// are copied by name.
        /// </summary>
        public class VersionItem { public string Component { get; set; } public string VersionString { get; set; } }
        public class ArrayItem { public string Array { get; set; } }
        public class VolumeItem { public string Array { get; set; } public string Volume { get; set; } public VolumeStateDomain State { get; set; } public string RaidType { get; set; } public ulong TotalSize { get; set; } }
        public class ControllerItem { public string Controller { get; set; } }
        public class DiskItem { public string DeviceID { get; set; } public DiskUsageDomain Usage { get; set; } public DiskStateDomain State { get; set; } public ulong TotalSize { get; set; } }
        public class EndDeviceItem { public string DeviceID { get; set; } public string SerialNumber { get; set; } public string Model { get; set; } public string FirmwareVersion { get; set; } }

        /// <summary>
        /// The collections start empty, so a snapshot with no data has empty lists, not null.
        /// </summary>
        public List<VersionItem> VersionCollection { get; set; } = new List<VersionItem>();
        public List<ArrayItem> ArrayCollection { get; set; } = new List<ArrayItem>();
        public List<VolumeItem> VolumeCollection { get; set; } = new List<VolumeItem>();
        public List<ControllerItem> ControllerCollection { get; set; } = new List<ControllerItem>();
        public List<DiskItem> DiskCollection { get; set; } = new List<DiskItem>();
        public List<EndDeviceItem> EndDeviceCollection { get; set; } = new List<EndDeviceItem>();

        /// <summary>
        /// Copies the collections of a snapshot object of the PSIClient assembly; each item's
        /// properties are read by name and enum values by their names.
        /// </summary>
        public static RstSnapshot From(object sdmSnapshot)
        {
            return new RstSnapshot
            {
                VersionCollection = Copy<VersionItem>(sdmSnapshot, nameof(VersionCollection)),
                ArrayCollection = Copy<ArrayItem>(sdmSnapshot, nameof(ArrayCollection)),
                VolumeCollection = Copy<VolumeItem>(sdmSnapshot, nameof(VolumeCollection)),
                ControllerCollection = Copy<ControllerItem>(sdmSnapshot, nameof(ControllerCollection)),
                DiskCollection = Copy<DiskItem>(sdmSnapshot, nameof(DiskCollection)),
                EndDeviceCollection = Copy<EndDeviceItem>(sdmSnapshot, nameof(EndDeviceCollection))
            };
        }

        private static List<T> Copy<T>(object source, string collectionName) where T : new()
        {
            // A missing or non-enumerable collection yields an empty list instead of an error.
            var items = source.GetType().GetProperty(collectionName)?.GetValue(source) as IEnumerable;
            if (items == null)
                return new List<T>();

            return items.Cast<object>().Select(item =>
            {
                var copy = new T();
                foreach (var property in typeof(T).GetProperties())
                {
                    // A property missing on the source item, or holding null, keeps the copy's
                    // default.
                    var value = item.GetType().GetProperty(property.Name)?.GetValue(item);
                    if (value == null)
                        continue;
                    // Every value goes through ToString. An unknown enum name makes Enum.Parse
                    // throw, which aborts the whole snapshot.
                    property.SetValue(copy, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, value.ToString())
                        : Convert.ChangeType(value.ToString(), property.PropertyType));
                }
                return copy;
            }).ToList();
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
