/*
 * Declares the managed entry points into the native raidapi.dll, which queries and configures
 * JMicron RAID controllers, their ports, SMART data, firmware and AES key information. Every
 * method is a static extern bound by the mangled C++ name in its EntryPoint, and the structures
 * passed by ref or as arrays are marshaled to and from native memory on each call. Most calls name
 * a controller by an int index, and callers in this namespace fill a five-slot CONTROLLER array
 * through InitAllController before reading port data from it.
 */
namespace Valrator.Libraries.Monitoring.Raid
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds only static extern declarations. Binding goes by the EntryPoint string, not the C#
    /// method name, so renaming a method changes nothing. The mangled names also encode the
    /// parameter types, so a change to a native signature changes the export name and the string
    /// here must change with it.
    /// </summary>
    public class JMicronNativeMethods
    {
        /// <summary>
        /// The caller must pass an array of at least five elements. SizeConst=5 with [Out] makes
        /// the marshaler give native code room for exactly five CONTROLLER structs, and the filled
        /// structs are visible in the array after the call. JMicronRaidInterface reads the int
        /// result as a controller count, where zero means none was found.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z17InitAllControllerP11_CONTROLLER")]
        public static extern int InitAllController([Out, MarshalAs(UnmanagedType.LPArray, SizeConst=5)] CONTROLLER[] aCtrlInfo);
        /// <summary>
        /// Cdecl like every export here, since they are C++ functions. The I1 return marshals the
        /// native one-byte bool; the default four-byte BOOL would read stray bytes.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z17GetControllerInfoiP11_CONTROLLER")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetControllerInfo(int ctrlIndex, ref CONTROLLER pCtrlInfo);
        /// <summary>
        /// The port number is a single byte. The SATA_PORT is marshaled both in and out through
        /// ref, so the caller's struct receives the native values.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15GetSataPortInfoihP10_SATA_PORT")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSataPortInfo(int ctrlIndex, byte portNum, ref SATA_PORT pSataInfo);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15GetRaidPortInfoihP10_RAID_PORT")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRaidPortInfo(int ctrlIndex, byte portNum, ref RAID_PORT pRaidInfo);
        /// <summary>
        /// The available-port buffer is a raw pointer with no length argument. The marshaler
        /// neither allocates nor copies it, so the caller owns that memory and must keep it alive
        /// and large enough for the call.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z17GetAvailableDisksP11_CONTROLLERPc")]
        public static extern int GetAvailableDisks(ref CONTROLLER pCtrl, IntPtr pAvailSataPort);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z17GetAvailableRaidsP11_CONTROLLERPc")]
        public static extern int GetAvailableRaids(ref CONTROLLER pCtrl, IntPtr pAvailRaidPort);
        /// <summary>
        /// nFunctionSupport is uint because the mangled name marks the native parameter as unsigned
        /// long, which is 32 bits on Windows. A C# ulong would not match its size.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z21GetAvailableFreeDisksP11_CONTROLLERmP11_DISK_SPACE")]
        public static extern int GetAvailableFreeDisks(ref CONTROLLER pCtrl, uint nFunctionSupport, ref DISK_SPACE pDiskSpace);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15GetFirmwareInfoiP14_FIRMWARE_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFirmwareInfo(int ctrlIndex, ref FIRMWARE_INFO pFirmwareInfo);
        /// <summary>
        /// The volumes to create and the volumes to delete are each passed as a count plus a ref to
        /// a RAID_VOLUME. bConfigType is a raw byte whose values are not named in this declaration.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z10ConfigRaidiiP12_RAID_VOLUMEiS0_h")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConfigRaid(int ctrlIndex, int nCreateVolumeCount, ref RAID_VOLUME pCreateRaidVol, int nDeleteVolumeCount, ref RAID_VOLUME pDeleteRaidVol, byte bConfigType);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z17CalculateRaidSizeP12_RAID_VOLUME")]
        public static extern uint CalculateRaidSize(ref RAID_VOLUME pRaidVolInfo);
        /// <summary>
        /// As with InitAllController, the array must hold at least thirty SMART_INFO elements,
        /// because SizeConst=30 fixes how many the marshaler passes and copies back.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z16GetDiskSmartInfoihP11_SMART_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetDiskSmartInfo(int ctrlIndex, byte portNum, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst=30)] SMART_INFO[] pSmartlInfo);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z27GetRaidRebuildingPercentageih")]
        public static extern int GetRaidRebuildingPercentage(int ctrlIndex, byte nRaidPort);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z12SetSpareDiskihP16_SPARE_DISK_INFOhh")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSpareDisk(int ctrlIndex, byte diskCount, ref SPARE_DISK_INFO pSpareDisk, byte nRaidPort, byte bSetFlag);
        /// <summary>
        /// The firmware image is a caller-owned raw pointer plus a 32-bit byte count, and the
        /// caller must keep that memory valid for the whole call. Progress is read separately
        /// through FirmwareUpdatePercentage with the same controller index.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z14FirmwareUpdateiimPh")]
        public static extern int FirmwareUpdate(int ctrlIndex, int flashIndex, uint fileSize, IntPtr pBuffer);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z24FirmwareUpdatePercentagei")]
        public static extern int FirmwareUpdatePercentage(int ctrlIndex);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z20GetControllerChangedv")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetControllerChanged();
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z19GetNotificationFlagiP19_NOTIFICATION_GROUPP16_HW_MONITOR_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetNotificationFlag(int ctrlIndex, ref NOTIFICATION_GROUP pNotificationGroup, ref HW_MONITOR_INFO pMonitorInfo);
        /// <summary>
        /// nEventCount is passed by ref, so the native side can both read and update the same int.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15ControllerEventiP11_CONTROLLERP19_NOTIFICATION_GROUPP11_EVENT_TYPEPi")]
        public static extern int ControllerEvent(int ctrlIndex, ref CONTROLLER pCtrlInfo, ref NOTIFICATION_GROUP pNotificationGroup, ref EVENT_TYPE eventInfo, ref int nEventCount);
        /// <summary>
        /// Vendor is uint for the same reason as nFunctionSupport: the native parameter is a 32-bit
        /// unsigned long on Windows.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z11SetVendorIDm")]
        public static extern void SetVendorID(uint Vendor);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z19ModifyRaidModelNameihP15_RAID_PARAMETER")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ModifyRaidModelName(int ctrlIndex, byte nRaidPort, ref RAID_PARAMETER pRaidParam);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z18ModifyRaidPasswordihP15_RAID_PARAMETER")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ModifyRaidPassword(int ctrlIndex, byte nRaidPort, ref RAID_PARAMETER pRaidParam);
        /// <summary>
        /// Unlike the other struct arguments, this one is out. The managed struct is not marshaled
        /// in first; only the filled result comes back.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z16GetHwMonitorInfoiP16_HW_MONITOR_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetHwMonitorInfo(int ctrlIndex, out HW_MONITOR_INFO pMonitorInfo);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z13SetNotifyFlagi")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetNotifyFlag([MarshalAs(UnmanagedType.I1)] bool bNotify);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z12RebootSystemv")]
        public static extern void RebootSystem();
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z12SetAlarmMutei")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAlarmMute(int ctrlIndex);
        /// <summary>
        /// This call names the controller by a byte instead of the int index used elsewhere. It
        /// takes the port list as a raw pointer with an explicit element count.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z12IdentifyDiskihPhi")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IdentifyDisk([MarshalAs(UnmanagedType.I1)] bool bLEDOn, byte nControllerID, IntPtr nPortList, int nPortListCount);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z18SetRebuildPriorityihh")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetRebuildPriority(int ctrlIndex, byte nRaidPort, byte nPriority);
        /// <summary>
        /// The standby time is an unsigned 16-bit value, so the argument can range from 0 to 65535.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15SetStandbyTimeriht")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStandbyTimer(int ctrlIndex, byte nRaidPort, ushort nTime);
        /// <summary>
        /// Takes a FIRMWARE_INFO by ref and a caller-owned raw buffer with no length argument, so
        /// the buffer must be as large as the native side reads.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z21IsFirmwareInfoMatchedP14_FIRMWARE_INFOPh")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsFirmwareInfoMatched(ref FIRMWARE_INFO pFirmwareInfo, IntPtr pBuffer);
        /// <summary>
        /// AES_INFO goes by ref for both reading and writing, so the same struct layout is
        /// marshaled in both directions.
        /// </summary>
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z14ReadAESKeyInfoiP9_AES_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadAESKeyInfo(int ctrlIndex, ref AES_INFO pstAesInfo);
        [DllImport("raidapi.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="_Z15WriteAESKeyInfoiP9_AES_INFO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteAESKeyInfo(int ctrlIndex, ref AES_INFO pstAesInfo);
    }
}
