/*
 * Reads RAID arrays, physical disks and SMART data from a HighPoint controller through HptMethods
 * and maps them into the program's model types. GetRaidArrays and GetDisks return an empty list
 * when the cached ControllerExists flag is false. Otherwise they read controller 0's info, ask for
 * up to 16 device ids and fetch an info struct for each id. GetDisks numbers bays from each disk's
 * position in the physical device list, and GetSmartAttributes reverses that formula to find the
 * device id again, so the two formulas must change together. SMART data comes from two IDE
 * pass-through commands; each returns a 512-byte payload that is turned into a structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Raid
{
    public class HighpointRaidInterface : IRaidInterface
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        /// <summary>
        /// Null until ControllerExists is first read. After that it holds the detection result for
        /// the rest of the process and is shared by all instances.
        /// </summary>
        private static bool? controllerExists = null;

        /// <summary>
        /// Because the value is static and cached, every instance and the explicit interface member
        /// get the same answer, computed once.
        /// </summary>
        public static bool ControllerExists
        {
            get
            {
                if (controllerExists == null)
                {
                    //Caches result so we don't have to execute function each time
                    controllerExists = CheckControllerExists();
                }

                return (bool)controllerExists;
            }
        }

        /// <summary>
        /// Uncached detection: a nonzero result from HptMethods.GetVersion counts as a present
        /// controller, and zero as none. Each call queries again, unlike ControllerExists.
        /// </summary>
        public static bool CheckControllerExists()
        {
            return HptMethods.GetVersion() != 0;
        }

        /// <summary>
        /// The explicit interface members forward to the static ones, so callers using
        /// IRaidInterface share the same cache.
        /// </summary>
        bool IRaidInterface.ControllerExists
        {
            get
            {
                return HighpointRaidInterface.ControllerExists;
            }
        }

        bool IRaidInterface.CheckControllerExists() {
            return HighpointRaidInterface.CheckControllerExists();
        }

        public HighpointRaidInterface()
        {

        }

        public List<RaidArray> GetRaidArrays()
        {
            if(!ControllerExists)
            {
                return new List<RaidArray>();
            }

            CONTROLLER_INFO controllerInfo = new CONTROLLER_INFO();
            CONTROLLER_INFO_V3 controllerInfoV3 = new CONTROLLER_INFO_V3();
            // The product id from GetControllerInfo goes into every array's Controller text. Only
            // the V3 call's return code is kept, to decide later whether a firmware suffix is
            // added.
            HptMethods.GetControllerInfo(0, ref controllerInfo);
            var getControllerInfoV3Result = HptMethods.GetControllerInfoV3(0, ref controllerInfoV3);

            var raidArrays = new List<RaidArray>();
            // The buffer holds 16 ids. GetLogicalDevices returns the count it reports, and that
            // count bounds the loop below.
            uint[] deviceIds = new uint[16];
            int logicalDevicesNumber = HptMethods.GetLogicalDevices(deviceIds, deviceIds.Length);

            // One struct is reused for every device; each GetDeviceInfoV4Array call overwrites it
            // through ref.
            LOGICAL_DEVICE_INFO_V4_ARRAY logicalDeviceInfoV4Array = new LOGICAL_DEVICE_INFO_V4_ARRAY();

            for (int i = 0; i < logicalDevicesNumber; i++)
            {
                var getDeviceInfoV4Result = HptMethods.GetDeviceInfoV4Array(deviceIds[i], ref logicalDeviceInfoV4Array);

                // Only successful reads (return code 0) of array-type logical devices become
                // RaidArray entries; any other device is skipped without a log entry.
                if (getDeviceInfoV4Result == 0 && logicalDeviceInfoV4Array.Type == LDT_TYPE.LDT_ARRAY)
                {
                    // Capacity is cast to long before it is multiplied by 512L, so the product is
                    // computed in 64 bits: 2,000,000 × 512 gives 1,024,000,000. StatusMessage
                    // drops the "ARRAY_FLAG_" prefix from the text that ToStringUniqueFlags
                    // produces.
                    RaidArray raidArray = new RaidArray
                    {
                        RaidArrayKey = logicalDeviceInfoV4Array.Array.Name,
                        Name = logicalDeviceInfoV4Array.Array.Name,
                        Status = MapRaidArrayStatus(logicalDeviceInfoV4Array.Array.Flags),
                        StatusMessage = logicalDeviceInfoV4Array.Array.Flags.ToStringUniqueFlags().Replace("ARRAY_FLAG_", ""),
                        Controller = "HighPoint " + controllerInfo.szProductID,
                        Type = MapRaidArrayType(logicalDeviceInfoV4Array.Array.ArrayType, logicalDeviceInfoV4Array.Array.SubArrayType),
                        Capacity = (long)logicalDeviceInfoV4Array.Capacity * 512L

                    };

                    if(getControllerInfoV3Result == 0)
                    {
                        raidArray.Controller = raidArray.Controller + " (" + ParseFirmwareVersion(controllerInfoV3.FirmwareVersion) + ")";
                    }

                    // check the status flag of the logical device
                    if (logicalDeviceInfoV4Array.Array.Flags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_VERIFYING))
                    {
                        // RebuildingProgress is divided by 100 and printed with one decimal, so
                        // 4567 becomes " (Verifying 45.7%)". The rebuilding branch below reads the
                        // same field, and if both flags are set, both suffixes are appended.
                        raidArray.StatusMessage += string.Format(" (Verifying {0:f1}%)", logicalDeviceInfoV4Array.Array.RebuildingProgress / 100d);
                    }

                    if (logicalDeviceInfoV4Array.Array.Flags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_REBUILDING))
                    {
                        raidArray.StatusMessage += string.Format(" (Rebuilding {0:f1}%)", logicalDeviceInfoV4Array.Array.RebuildingProgress / 100d);
                    }

                    raidArrays.Add(raidArray);
                }
            }

            return raidArrays;
        }

        public List<Disk> GetDisks()
        {
            if (!ControllerExists)
            {
                return new List<Disk>();
            }

            CONTROLLER_INFO controllerInfo = new CONTROLLER_INFO();
            HptMethods.GetControllerInfo(0, ref controllerInfo);
            // Chooses the bay numbering direction: 3740A products count bays upward from the first
            // device id, and all other products count downward.
            bool product3740A = controllerInfo.szProductID.Contains("3740A");

            var disks = new List<Disk>();
            uint[] deviceIds = new uint[16];
            int deviceNumber = HptMethods.GetPhysicalDevices(deviceIds, deviceIds.Length);

            LOGICAL_DEVICE_INFO_V4_DEVICE logicalDeviceInfoV4Device = new LOGICAL_DEVICE_INFO_V4_DEVICE();

            for (int i = 0; i < deviceNumber; i++)
            {
                var getDeviceInfoV4Result = HptMethods.GetDeviceInfoV4Device(deviceIds[i], ref logicalDeviceInfoV4Device);

                if (getDeviceInfoV4Result == 0 && logicalDeviceInfoV4Device.Type == LDT_TYPE.LDT_DEVICE)
                {
                    // Worked example with 4 devices: a 3740A gives i=0 bay 1 and i=3 bay 4; other
                    // products give i=0 bay 4 and i=3 bay 1. SerialNumber and FirmwareRevision are
                    // byte arrays that pass through ParseLittleEndianString, while ModelNumber is
                    // used as a string directly.
                    var disk = new Disk
                    {
                        DiskKey = ParseLittleEndianString(logicalDeviceInfoV4Device.Device.IdentifyData.SerialNumber).Trim(),
                        Name = logicalDeviceInfoV4Device.Device.IdentifyData.ModelNumber.Trim(),
                        Status = MapDiskStatus(logicalDeviceInfoV4Device.Device.Flags),
                        StatusMessage = logicalDeviceInfoV4Device.Device.Flags.ToStringUniqueFlags().Replace("DEVICE_FLAG_", ""),
                        Bay = product3740A ? i + 1 : deviceNumber - i,
                        Type = DiskType.Hard,
                        Capacity = (long)logicalDeviceInfoV4Device.Capacity * 512L,
                        ModelName = logicalDeviceInfoV4Device.Device.IdentifyData.ModelNumber.Trim(),
                        SerialNumber = ParseLittleEndianString(logicalDeviceInfoV4Device.Device.IdentifyData.SerialNumber).Trim(),
                        Firmware = ParseLittleEndianString(logicalDeviceInfoV4Device.Device.IdentifyData.FirmwareRevision).Trim()
                    };

                    // Disks are collected in device-list order and then sorted by Bay, so for
                    // non-3740A controllers the returned list is in reverse device-id order.
                    disks.Add(disk);
                }
            }

            // order the disk list by the disk bay number
            disks.Sort((d1, d2) => d1.Bay.CompareTo(d2.Bay));

            return disks;
        }

        /// <summary>
        /// Unlike the other queries, this method does not consult ControllerExists. It relies on
        /// the disk's Bay to find the device again.
        /// </summary>
        public List<SmartAttribute> GetSmartAttributes(Disk disk)
        {
            var smartAttributes = new List<SmartAttribute>();

            CONTROLLER_INFO controllerInfo = new CONTROLLER_INFO();
            HptMethods.GetControllerInfo(0, ref controllerInfo);
            bool product3740A = controllerInfo.szProductID.Contains("3740A");

            uint[] deviceIds = new uint[16];
            // Inverts GetDisks' bay formula. With 4 devices on a non-3740A controller, bay 4 maps
            // to deviceIds[0] and bay 1 to deviceIds[3]; on a 3740A, bay n maps to deviceIds[n-1].
            // The result is only right while the device list keeps the order it had when the bay
            // was assigned.
            int deviceNumber = HptMethods.GetPhysicalDevices(deviceIds, deviceIds.Length);

            // find the device id by the disk bay number
            var deviceId = product3740A ? deviceIds[disk.Bay - 1] : deviceIds[deviceNumber - disk.Bay];

            // Both reads throw InvalidOperationException on a nonzero pass-through result. Any
            // exception here is logged, and the attributes collected so far are returned, which is
            // an empty list if either read fails.
            try
            {
                // get the corresponding threshold values.
                ATA_SMART_THRESHOLDS_PVT thresholds = GetSmartThresholds(deviceId);

                // get SMART values
                ATA_SMART_VALUES values = GetSmartValues(deviceId);

                for (int i = 0; i < values.vendor_attributes.Length; i++)
                {
                    ATA_SMART_ATTRIBUTE value = values.vendor_attributes[i];
                    // Each threshold is paired with the value at the same array index.
                    ATA_SMART_THRESHOLD_ENTRY threshold = thresholds.thres_entries[i];

                    // Entries whose id is 0 are skipped.
                    if (value.id != 0)
                    {
                        // IsOK compares the current value with its threshold: current 100 with
                        // threshold 36 is OK, and current 30 is not.
                        smartAttributes.Add(new SmartAttribute((int)value.id)
                        {
                            Current = value.current,
                            Worst = value.worst,
                            Flags = value.flags,
                            Threshold = threshold.threshold,
                            RawBytes = value.raw,
                            IsOK = value.current >= threshold.threshold
                        });
                    }
                }
            }
            catch (Exception e)
            {
                log.Log(LogLevel.Error, e, string.Format("Could not get SMART data for HPT disk: {0}", disk));
            }


            return smartAttributes;
        }

        /// <summary>
        /// Issues a single-sector SMART read through IDE pass-through for the given device id. A
        /// nonzero return code throws with that code in the message. On success, 512 bytes are
        /// copied from DataBuffer starting at offset 16 and converted to the thresholds structure.
        /// </summary>
        public ATA_SMART_THRESHOLDS_PVT GetSmartThresholds(uint deviceId)
        {
            IDE_PASS_THROUGH_HEADER header = new IDE_PASS_THROUGH_HEADER();
            header.idDisk = deviceId;
            header.bCommandReg = 0xB0; // 0xB0 Execute SMART Features
            header.bFeaturesReg = 0xD1; // 0xD1 Return SMART Attribute Threshold Values
            header.bLbaLowReg = 0x00;
            header.bLbaMidReg = 0x4F;
            header.bLbaHighReg = 0xC2;
            header.bDriveHeadReg = 0xA0; // Drive/Select value 1010:	Drive/Head register to one of the 4 bit LBA
            header.bSectorCountReg = 0x00;
            header.protocol = 1; // PIO data‐in protocol
            header.nSectors = 1;

            int HptResult = HptMethods.GetIdePassThrough(ref header);
            if (HptResult != 0)
            {
                throw new InvalidOperationException(
                    $"Error while getting SMART threshold values for disk {deviceId}. Return code: {HptResult}");
            }

            // Only the 512 bytes after the first 16 in DataBuffer are used for the structure.
            var headerDataBufferBytes = new byte[512];
            Array.Copy(header.DataBuffer, 16, headerDataBufferBytes, 0, 512);
            return headerDataBufferBytes.ByteArrayToStructure<ATA_SMART_THRESHOLDS_PVT>();
        }

        /// <summary>
        /// Works like GetSmartThresholds except for the features register and the structure
        /// produced. It is called after GetSmartThresholds, so a failure in either leaves
        /// GetSmartAttributes with no entries.
        /// </summary>
        public ATA_SMART_VALUES GetSmartValues(uint deviceId)
        {
            IDE_PASS_THROUGH_HEADER header = new IDE_PASS_THROUGH_HEADER();
            header.idDisk = deviceId;
            header.bCommandReg = 0xB0; // 0xB0 Execute SMART Features
            header.bFeaturesReg = 0xD0;	// Return smart attribute values
            header.bLbaLowReg = 0x00;	// Sector num
            header.bLbaMidReg = 0x4F;
            header.bLbaHighReg = 0xC2;
            header.bDriveHeadReg = 0xA0; // Drive/Select value 1010:	Drive/Head register to one of the 4 bit LBA
            header.bSectorCountReg = 0x00;
            header.protocol = 1; // PIO data‐in protocol
            header.nSectors = 1;

            int HptResult = HptMethods.GetIdePassThrough(ref header);
            if (HptResult != 0)
            {
                throw new InvalidOperationException(
                    $"Error while getting SMART values for disk {deviceId}. Return code: {HptResult}");
            }

            var headerDataBufferBytes = new byte[512];
            Array.Copy(header.DataBuffer, 16, headerDataBufferBytes, 0, 512);
            return headerDataBufferBytes.ByteArrayToStructure<ATA_SMART_VALUES>();
        }

        #region Utility functions

        private RaidArrayStatus MapRaidArrayStatus(ARRAY_FLAGS arrayFlags)
        {
            // Checks run from most to least severe, so a broken array that is also rebuilding
            // reports Broken.
            if (arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_BROKEN))
            {
                return RaidArrayStatus.Broken;
            }

            if (arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_REBUILDING))
            {
                return RaidArrayStatus.Rebuilding;
            }

            // Any of these four flags marks the array Degraded, unless Broken or Rebuilding was
            // found above.
            if (arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_BROKEN_REDUNDANT)
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_NEEDBUILDING)
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_NEED_AUTOREBUILD)
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_DISABLED))
            {
                return RaidArrayStatus.Degraded;
            }

            // Transforming arrays report Unknown rather than Normal.
            if (arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_NEEDTRANSFORM) || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_TRANSFORMING))
            {
                return RaidArrayStatus.Unknown;
            }

            // Initializing, verifying and zero-starting arrays count as Normal, the same as an
            // array with none of the checked flags.
            if (arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_INITIALIZING) 
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_NEEDINITIALIZING)
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_VERIFYING)
                || arrayFlags.HasFlag(ARRAY_FLAGS.ARRAY_FLAG_ZERO_STARTING))
            {
                return RaidArrayStatus.Normal;
            }

            return RaidArrayStatus.Normal;
        }


        /// <summary>
        /// Disabled is checked first, so a disk that is both disabled and uninitialized reports
        /// Failed. Any other flag combination reports OK.
        /// </summary>
        private DiskStatus MapDiskStatus(DEVICE_FLAGS diskFlags)
        {
            if (diskFlags.HasFlag(DEVICE_FLAGS.DEVICE_FLAG_DISABLED))
                return DiskStatus.Failed;
            if (diskFlags.HasFlag(DEVICE_FLAGS.DEVICE_FLAG_UNINITIALIZED))
                return DiskStatus.Unknown;

            return DiskStatus.OK;
        }

        /// <summary>
        /// The nested pairs are checked before the switch on the top level alone. AT_RAID0 with sub
        /// AT_RAID1 gives Raid10, but AT_RAID1 with sub AT_RAID0 falls through to Raid1.
        /// </summary>
        private RaidArrayType MapRaidArrayType(AT_TYPE raidLevel, AT_TYPE subRaidLevel)
        {
            if (raidLevel == AT_TYPE.AT_RAID0 && subRaidLevel == AT_TYPE.AT_RAID1)
                return RaidArrayType.Raid10;


            if (raidLevel == AT_TYPE.AT_RAID0 && subRaidLevel == AT_TYPE.AT_RAID5)
                return RaidArrayType.Raid50;


            switch (raidLevel)
            {
                case AT_TYPE.AT_RAID0:
                    return RaidArrayType.Raid0;
                case AT_TYPE.AT_RAID1:
                    return RaidArrayType.Raid1;
                case AT_TYPE.AT_RAID3:
                    return RaidArrayType.Raid3;
                case AT_TYPE.AT_RAID4:
                    return RaidArrayType.Raid4;
                case AT_TYPE.AT_RAID5:
                    return RaidArrayType.Raid5;
                case AT_TYPE.AT_RAID6:
                    return RaidArrayType.Raid6;
                case AT_TYPE.AT_RAID1E:
                    return RaidArrayType.Raid1E;

                default:
                    // AT_UNKNOWN and AT_JBOD are not mappable
                    return RaidArrayType.Unknown;
            }
        }

        private string ParseFirmwareVersion(uint fwVersion)
        {
            uint major = (fwVersion >> 24) & 0xFF;
            uint minor1 = (fwVersion >> 16) & 0xFF;
            uint minor2 = (fwVersion >> 8) & 0xFF;
            uint minor3 = (fwVersion & 0xFF);

            return $"v{major}.{minor1}.{minor2}.{minor3}";
        }

        /// <summary>
        /// Swaps each pair of bytes before ASCII decoding, so the bytes "BADC" decode to "ABCD". An
        /// empty array gives an empty string.
        /// </summary>
        private string ParseLittleEndianString(byte[] bytes)
        {
            // An odd length would leave the last byte without a partner, so it is rejected with
            // ArgumentException.
            if (bytes.Length % 2 != 0)
            {
                throw new ArgumentException("Byte array must be multiple of 2.", "bytes");
            }

            var converted = new byte[bytes.Length];

            for (var i = 0; i < bytes.Length; i += 2)
            {
                converted[i] = bytes[i + 1];
                converted[i + 1] = bytes[i];
            }

            return System.Text.Encoding.ASCII.GetString(converted);
        }
        #endregion
    }
}
