namespace Valrator.Libraries.Monitoring.Raid
{
    using System;
    using System.Runtime.InteropServices;

    // Structures and status values of the JMicron RAID library (raidapi.dll), as JMicronNativeMethods
    // passes them. The sizes come from JMicronNativeConstants.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct RAID_PORT
    {
        /// <summary>
        /// Sequential layout: field order and types must match the native struct byte for byte.
        /// Capacity counts 32 MiB units, so 32768 is 1 TiB. Convert it to bytes as ulong, because a
        /// uint product overflows from 128 units on.
        /// </summary>
        public byte PortState;
        /// <summary>
        /// With CharSet.Ansi, ByValTStr holds SizeConst single bytes inline, terminator included,
        /// so at most SizeConst - 1 characters come through.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JMicronNativeConstants.MODELNAME_LENGTH)]
        public string ModelName;
        public byte RaidStatus;
        public byte RaidLevel;
        /// <summary>In units of 32 MiB.</summary>
        public uint Capacity;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SATA_PORT
    {
        public byte PortType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JMicronNativeConstants.SERIALNUMBER_LENGTH)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JMicronNativeConstants.MODELNAME_LENGTH)]
        public string ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JMicronNativeConstants.DISK_FIRMWAREVERSION_LENGTH)]
        public string FirmwareVersion;
        /// <summary>JMicronDiskStatus flags.</summary>
        public ushort PortErrorStatus;
        public byte Page0MemberIndex;
        /// <summary>In units of 32 MiB.</summary>
        public uint Capacity;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CONTROLLER
    {
        /// <summary>
        /// ByValArray needs exactly SizeConst elements. A managed array of any other length fails
        /// when the struct is marshalled to native.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = JMicronNativeConstants.MAX_RAID_IN_CONTROLLER)]
        public RAID_PORT[] Raid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = JMicronNativeConstants.MAX_DISK_IN_CONTROLLER)]
        public SATA_PORT[] Sata;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FIRMWARE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JMicronNativeConstants.MODELNAME_LENGTH)]
        public string ProductName;
        public ushort FirmwareVersion;
        public ushort FirmwareDateCode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AES_INFO
    {
        /// <summary>
        /// The key is carried inline as exactly AES_LENGTH bytes, not as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = JMicronNativeConstants.AES_LENGTH)]
        public byte[] Key;
    }

    // Passed only by the library calls the project does not make; their fields are not read.
    [StructLayout(LayoutKind.Sequential)] public struct DISK_SPACE { }
    [StructLayout(LayoutKind.Sequential)] public struct RAID_VOLUME { }
    [StructLayout(LayoutKind.Sequential)] public struct SMART_INFO { }
    [StructLayout(LayoutKind.Sequential)] public struct SPARE_DISK_INFO { }
    [StructLayout(LayoutKind.Sequential)] public struct NOTIFICATION_GROUP { }
    [StructLayout(LayoutKind.Sequential)] public struct HW_MONITOR_INFO { }
    [StructLayout(LayoutKind.Sequential)] public struct EVENT_TYPE { }
    [StructLayout(LayoutKind.Sequential)] public struct RAID_PARAMETER { }

    /// <summary>RAID_PORT.RaidStatus (the RAID_STATE_* values).</summary>
    public enum JMicronRaidStatus : byte
    {
        Broken = JMicronNativeConstants.RAID_STATE_BROKEN,
        Degraded = JMicronNativeConstants.RAID_STATE_DEGRADE,
        Rebuilding = JMicronNativeConstants.RAID_STATE_REBUILDING,
        Normal = JMicronNativeConstants.RAID_STATE_NORMAL,
        Expansion = JMicronNativeConstants.RAID_STATE_EXPANSION,
        Backup = JMicronNativeConstants.RAID_STATE_BACKUP,
        AesError = JMicronNativeConstants.RAID_STATE_AES_ERROR,
        /// <summary>
        /// Unknown has no initializer, so it takes AesError's value plus one. It must differ from
        /// every RAID_STATE_* value, or a cast RaidStatus could not be told apart from it.
        /// </summary>
        Unknown,
    }

    /// <summary>SATA_PORT.PortErrorStatus (the SATA_ERROR_* flags).</summary>
    [Flags]
    public enum JMicronDiskStatus : ushort
    {
        /// <summary>
        /// Normal is zero, so HasFlag(Normal) is true for every value. Test for no errors with ==
        /// Normal.
        /// </summary>
        Normal = 0,
        GetSignature = JMicronNativeConstants.SATA_ERROR_GET_SIGNATURE,
        InitRaidInfo = JMicronNativeConstants.SATA_ERROR_INIT_RAID_INFO,
        UpdateRaidInfoRead = JMicronNativeConstants.SATA_ERROR_UPDATE_RAID_INFO_READ,
        UpdateRaidInfoWrite = JMicronNativeConstants.SATA_ERROR_UPDATE_RAID_INFO_WRITE,
        UpdateRaidLogInfo = JMicronNativeConstants.SATA_ERROR_UPDATE_RAID_LOG_INFO,
        GetSmartInfo = JMicronNativeConstants.SATA_ERROR_GET_SMART_INFO,
        DiskDamaged = JMicronNativeConstants.SATA_ERROR_DISK_DAMAGE,
        BadSector = JMicronNativeConstants.SATA_ERROR_BAD_SECTOR,
        Page0NullMember = JMicronNativeConstants.SATA_ERROR_PAGE0_NULL_MEMBER,
        Page1NullMember = JMicronNativeConstants.SATA_ERROR_PAGE1_NULL_MEMBER,
        Page0AreaDamaged = JMicronNativeConstants.SATA_ERROR_PAGE0_AREA_DAMAGE,
        Page1AreaDamaged = JMicronNativeConstants.SATA_ERROR_PAGE1_AREA_DAMAGE,
        Page0InfoBadSector = JMicronNativeConstants.SATA_ERROR_PAGE0_INFO_BAD_SECTOR,
        Page1InfoBadSector = JMicronNativeConstants.SATA_ERROR_PAGE1_INFO_BAD_SECTOR,
    }
}
