using System;
using System.Runtime.InteropServices;

namespace Valrator.Libraries.Monitoring.Raid
{
    /// <summary>
    /// Calls into the HighPoint RAID management library (hptintf.dll), which is installed with the
    /// HighPoint driver. Where the library is missing, every call throws DllNotFoundException.
    /// All functions return 0 on success, except GetVersion (0 means no driver) and the two device
    /// lists (the number of ids written).
    /// </summary>
    public static class HptMethods
    {
        private const string HptDll = "hptintf.dll";

        [DllImport(HptDll, EntryPoint = "HPT_GetVersion")]
        public static extern uint GetVersion();

        [DllImport(HptDll, EntryPoint = "HPT_GetControllerInfo")]
        public static extern int GetControllerInfo(int id, ref CONTROLLER_INFO pInfo);

        [DllImport(HptDll, EntryPoint = "HPT_GetControllerInfoV3")]
        public static extern int GetControllerInfoV3(int id, ref CONTROLLER_INFO_V3 pInfo);

        [DllImport(HptDll, EntryPoint = "HPT_GetLogicalDevices")]
        public static extern int GetLogicalDevices([Out] uint[] pIds, int nMaxCount);

        [DllImport(HptDll, EntryPoint = "HPT_GetPhysicalDevices")]
        public static extern int GetPhysicalDevices([Out] uint[] pIds, int nMaxCount);

        /// <summary>
        /// One library function fills an array or a device record, told apart by Type; the two
        /// declarations read its answer as one or the other.
        /// </summary>
        [DllImport(HptDll, EntryPoint = "HPT_GetDeviceInfoV4")]
        public static extern int GetDeviceInfoV4Array(uint id, ref LOGICAL_DEVICE_INFO_V4_ARRAY pInfo);

        [DllImport(HptDll, EntryPoint = "HPT_GetDeviceInfoV4")]
        public static extern int GetDeviceInfoV4Device(uint id, ref LOGICAL_DEVICE_INFO_V4_DEVICE pInfo);

        /// <summary>
        /// Sends an ATA command to a disk; the data read comes back in DataBuffer after its 16-byte
        /// header.
        /// </summary>
        [DllImport(HptDll, EntryPoint = "HPT_IdePassThrough")]
        public static extern int GetIdePassThrough(ref IDE_PASS_THROUGH_HEADER p);
    }

    public enum LDT_TYPE : byte
    {
        LDT_ARRAY = 1,
        LDT_DEVICE = 2,
    }

    /// <summary>Array types; a RAID 10 or 50 is a RAID 0 of RAID 1 or RAID 5 sub-arrays.</summary>
    public enum AT_TYPE : byte
    {
        AT_UNKNOWN = 0,
        AT_RAID0 = 1,
        AT_RAID1 = 2,
        AT_RAID5 = 3,
        AT_RAID6 = 4,
        AT_RAID3 = 5,
        AT_RAID4 = 6,
        AT_JBOD = 7,
        AT_RAID1E = 8,
    }

    [Flags]
    public enum ARRAY_FLAGS : uint
    {
        ARRAY_FLAG_DISABLED = 0x00000001,
        ARRAY_FLAG_NEEDBUILDING = 0x00000002,
        ARRAY_FLAG_REBUILDING = 0x00000004,
        ARRAY_FLAG_BROKEN = 0x00000008,
        ARRAY_FLAG_VERIFYING = 0x00000010,
        ARRAY_FLAG_INITIALIZING = 0x00000020,
        ARRAY_FLAG_TRANSFORMING = 0x00000040,
        ARRAY_FLAG_NEEDTRANSFORM = 0x00000080,
        ARRAY_FLAG_NEEDINITIALIZING = 0x00000100,
        ARRAY_FLAG_BROKEN_REDUNDANT = 0x00000200,
        ARRAY_FLAG_NEED_AUTOREBUILD = 0x00000400,
        ARRAY_FLAG_ZERO_STARTING = 0x00000800,
    }

    [Flags]
    public enum DEVICE_FLAGS : uint
    {
        DEVICE_FLAG_DISABLED = 0x00000001,
        DEVICE_FLAG_UNINITIALIZED = 0x00000002,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CONTROLLER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 35)]
        public string szProductID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 35)]
        public string szVendorID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CONTROLLER_INFO_V3
    {
        /// <summary>One version part per byte, highest first.</summary>
        public uint FirmwareVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HPT_ARRAY_INFO_V4
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public ARRAY_FLAGS Flags;
        public AT_TYPE ArrayType;
        public AT_TYPE SubArrayType;
        /// <summary>In hundredths of a percent.</summary>
        public uint RebuildingProgress;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct IDENTIFY_DATA
    {
        /// <summary>ATA identify text: each pair of bytes is swapped.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FirmwareRevision;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string ModelNumber;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HPT_DEVICE_INFO_V4
    {
        public DEVICE_FLAGS Flags;
        public IDENTIFY_DATA IdentifyData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LOGICAL_DEVICE_INFO_V4_ARRAY
    {
        public LDT_TYPE Type;
        /// <summary>In 512-byte sectors.</summary>
        public ulong Capacity;
        public HPT_ARRAY_INFO_V4 Array;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LOGICAL_DEVICE_INFO_V4_DEVICE
    {
        public LDT_TYPE Type;
        /// <summary>In 512-byte sectors.</summary>
        public ulong Capacity;
        public HPT_DEVICE_INFO_V4 Device;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IDE_PASS_THROUGH_HEADER
    {
        public uint idDisk;
        public byte bFeaturesReg;
        public byte bSectorCountReg;
        public byte bLbaLowReg;
        public byte bLbaMidReg;
        public byte bLbaHighReg;
        public byte bDriveHeadReg;
        public byte bCommandReg;
        public byte nSectors;
        public byte protocol;
        /// <summary>A 16-byte header, then one 512-byte sector.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 + 512)]
        public byte[] DataBuffer;
    }

    /// <summary>One 12-byte entry of the ATA SMART data sector.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ATA_SMART_ATTRIBUTE
    {
        public byte id;
        public ushort flags;
        public byte current;
        public byte worst;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] raw;
        public byte reserv;
    }

    /// <summary>The ATA SMART data sector (512 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512)]
    public struct ATA_SMART_VALUES
    {
        public ushort revnumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public ATA_SMART_ATTRIBUTE[] vendor_attributes;
    }

    /// <summary>One 12-byte entry of the ATA SMART thresholds sector.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ATA_SMART_THRESHOLD_ENTRY
    {
        public byte id;
        public byte threshold;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] reserved;
    }

    /// <summary>The ATA SMART thresholds sector (512 bytes).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512)]
    public struct ATA_SMART_THRESHOLDS_PVT
    {
        public ushort revnumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public ATA_SMART_THRESHOLD_ENTRY[] thres_entries;
    }
}
