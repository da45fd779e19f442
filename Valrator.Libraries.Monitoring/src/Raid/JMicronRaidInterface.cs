/*
 * Reports RAID arrays and member disks from a JMicron controller by calling raidapi.dll through
 * JMicronNativeMethods and mapping the raw structures onto the shared Model types. Controller
 * presence is probed once and cached in a static nullable. Both list methods retry their query up
 * to three times, sleeping one second after each empty result. Each query re-runs
 * InitAllController into a fresh five-slot array, reads only the first controller, and keeps RAID
 * ports with a positive state or SATA ports with a positive type. Native status codes and RAID
 * levels are translated by the private map methods, and capacities are scaled from 32 MiB units to
 * bytes.
 */
namespace Valrator.Libraries.Monitoring.Raid
{
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class JMicronRaidInterface : IRaidInterface
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();
        /// <summary>
        /// Null until the ControllerExists getter first runs. After that it holds the first probe
        /// result, and nothing in this class resets it, so a controller that appears later is not
        /// seen through the property.
        /// </summary>
        private static bool? controllerExists = null;

        public static bool ControllerExists
        {
            get
            {
                if (!controllerExists.HasValue)
                {
                    controllerExists = CheckControllerExists();
                }
                return controllerExists.Value;
            }
        }

        /// <summary>
        /// Probes on every call and does not touch the cached field, so it gives a fresh answer
        /// where the property gives the first one. A nonzero result from InitAllController counts
        /// as present.
        /// </summary>
        public static bool CheckControllerExists()
        {
            // Five slots are required because the native declaration marshals exactly five
            // CONTROLLER structs.
            CONTROLLER[] aCtrlInfo = new CONTROLLER[5];
            return JMicronNativeMethods.InitAllController(aCtrlInfo) != 0;
        }

        #region IRaidInterface Members

        /// <summary>
        /// The explicit interface members forward to the statics, so interface callers share the
        /// same cache and probe.
        /// </summary>
        bool IRaidInterface.ControllerExists
        {
            get { return JMicronRaidInterface.ControllerExists; }
        }

        bool IRaidInterface.CheckControllerExists()
        {
            return JMicronRaidInterface.CheckControllerExists();
        }

        /// <summary>
        /// Tries GetRaidArraysImpl up to three times, since attempts++ &lt; 3 passes for 0, 1 and
        /// 2. A sleep follows every empty result, including the third. A controller with no active
        /// arrays therefore blocks this call for about three seconds and returns an empty list. A
        /// non-empty result ends the loop at once.
        /// </summary>
        public List<Valrator.Libraries.Model.RaidArray> GetRaidArrays()
        {
            int attempts = 0;
            List<RaidArray> raidArrays = new List<RaidArray>();

            while (raidArrays.Count == 0 && (attempts++ < 3))
            {
                raidArrays = GetRaidArraysImpl();
                if (raidArrays.Count == 0)
                {
                    Thread.Sleep(1000);
                }
            }
            return raidArrays;
        }

        /// <summary>
        /// Uses the same retry rule as GetRaidArrays: at most three reads of GetDisksImpl, with one
        /// second of sleep after each empty one.
        /// </summary>
        public List<Disk> GetDisks()
        {
            int attempts = 0;
            List<Disk> disks = new List<Disk>();

            while (disks.Count == 0 && (attempts++ < 3))
            {
                disks = GetDisksImpl();
                if (disks.Count == 0)
                {
                    Thread.Sleep(1000);
                }
            }
            return disks;
        }

        /// <summary>
        /// Always returns a new empty list; this class never calls GetDiskSmartInfo.
        /// </summary>
        public List<SmartAttribute> GetSmartAttributes(Disk disk)
        {
            return new List<SmartAttribute>();
        }

        #endregion

        /// <summary>
        /// Returns an empty list, never null, in three cases: the cached probe found no controller,
        /// InitAllController now finds none, or firmware info for controller 0 cannot be read. The
        /// firmware info is needed to build the Controller text of every array.
        /// </summary>
        private List<Valrator.Libraries.Model.RaidArray> GetRaidArraysImpl()
        {
            List<RaidArray> raidArrays = new List<RaidArray>();

            CONTROLLER[] aCtrlInfo = new CONTROLLER[5];
            FIRMWARE_INFO fwInfo = new FIRMWARE_INFO();
            if (ControllerExists)
            {
                int nCtrlNum = JMicronNativeMethods.InitAllController(aCtrlInfo);
                if (nCtrlNum != 0)
                {
                    bool success = JMicronNativeMethods.GetFirmwareInfo(0, ref fwInfo);
                    if (success)
                    {
                        // Only the first controller's RAID ports are read, and ports with
                        // PortState 0 are dropped as empty slots.
                        List<RAID_PORT> activeRaids = aCtrlInfo[0].Raid.Where(rr => rr.PortState > 0).ToList();
                        foreach (RAID_PORT raidPort in activeRaids)
                        {
                            // Arrays are keyed and named by their trimmed model name, so two
                            // arrays that share a name get the same key. Capacity counts 32 MiB
                            // units and is widened to long before multiplying: 1000 units becomes
                            // 1000 * 33,554,432 = 33,554,432,000 bytes, which would overflow a
                            // 32-bit product. Firmware version 0x1234 and date code 0x1234 give
                            // the suffix (v1.234 [12/34]).
                            RaidArray raidArray = new RaidArray
                            {
                                RaidArrayKey = raidPort.ModelName.Trim(),
                                Name = raidPort.ModelName.Trim(),
                                Status = MapRaidArrayStatus((JMicronRaidStatus)raidPort.RaidStatus),
                                StatusMessage = ((JMicronRaidStatus)raidPort.RaidStatus).ToString(),
                                Controller = "JMicron " + fwInfo.ProductName.Trim() + " (" + ParseFirmwareVersion(fwInfo.FirmwareVersion) + " [" + ParseFirmwareDate(fwInfo.FirmwareDateCode) + "])",
                                Type = MapRaidArrayType(raidPort.RaidLevel),
                                Capacity = (long)(raidPort.Capacity) * 32L * 1024 * 1024
                            };
                            raidArrays.Add(raidArray);
                        }
                    }
                }
            }
            return raidArrays;
        }

        /// <summary>
        /// Unlike GetRaidArraysImpl, this path needs no firmware info. It returns an empty list
        /// when the cached probe or a fresh InitAllController finds no controller.
        /// </summary>
        private List<Disk> GetDisksImpl()
        {
            List<Disk> disks = new List<Disk>();

            CONTROLLER[] aCtrlInfo = new CONTROLLER[5];
            if (ControllerExists)
            {
                int nCtrlNum = JMicronNativeMethods.InitAllController(aCtrlInfo);
                if (nCtrlNum != 0)
                {
                    // Only the first controller's SATA ports are read; a PortType of 0 marks an
                    // unused port, which is dropped.
                    List<SATA_PORT> sataPorts = aCtrlInfo[0].Sata.Where(ss => ss.PortType > 0).ToList();
                    foreach (SATA_PORT sataPort in sataPorts)
                    {
                        // DiskKey is the trimmed serial number. Bay turns the zero-based
                        // Page0MemberIndex into a one-based number, so index 0 becomes bay 1.
                        // Capacity uses the same 32 MiB unit as arrays.
                        Disk d = new Disk
                        {
                            DiskKey = sataPort.SerialNumber.Trim(),
                            Name = sataPort.ModelName.Trim(),
                            Status = MapDiskStatus((JMicronDiskStatus)sataPort.PortErrorStatus),
                            StatusMessage = ((JMicronDiskStatus)sataPort.PortErrorStatus).ToString(),
                            Bay = sataPort.Page0MemberIndex + 1,
                            Type = DiskType.Disk,
                            Capacity = (long)(sataPort.Capacity) * 32L * 1024L * 1024L,
                            ModelName = sataPort.ModelName.Trim(),
                            SerialNumber = sataPort.SerialNumber.Trim(),
                            Firmware = sataPort.FirmwareVersion.Trim(),
                        };
                        disks.Add(d);
                    }
                }
            }
            return disks;
        }

        /// <summary>
        /// Backup and any value not listed map to Normal; Broken, Unknown and AesError map to
        /// Error. The default label sits among the cases, which C# allows because label order does
        /// not affect matching.
        /// </summary>
        private RaidArrayStatus MapRaidArrayStatus(JMicronRaidStatus jmRaidStatus)
        {
            switch (jmRaidStatus)
            {
                case JMicronRaidStatus.Normal:
                    return RaidArrayStatus.Normal;
                case JMicronRaidStatus.Degraded:
                    return RaidArrayStatus.Degraded;
                case JMicronRaidStatus.Rebuilding:
                    return RaidArrayStatus.Rebuilding;
                case JMicronRaidStatus.Expansion:
                    return RaidArrayStatus.Expansion;
                case JMicronRaidStatus.Backup:
                default:
                    return RaidArrayStatus.Normal;
                case JMicronRaidStatus.Broken:
                case JMicronRaidStatus.Unknown:
                case JMicronRaidStatus.AesError:
                    return RaidArrayStatus.Error;
            }
        }

        private DiskStatus MapDiskStatus(JMicronDiskStatus jmDiskStatus)
        {
            // Any damage bit wins over benign bits. For DiskDamaged combined with GetSignature the
            // masked value is nonzero, so the result is Error before the switch runs.
            const JMicronDiskStatus damageFlags = JMicronDiskStatus.DiskDamaged | JMicronDiskStatus.BadSector | JMicronDiskStatus.Page0AreaDamaged | JMicronDiskStatus.Page1AreaDamaged | JMicronDiskStatus.Page0InfoBadSector | JMicronDiskStatus.Page1InfoBadSector;
            if ((jmDiskStatus & damageFlags) != 0)
            {
                return DiskStatus.Error;
            }
            switch (jmDiskStatus)
            {
                case JMicronDiskStatus.Normal:
                case JMicronDiskStatus.GetSignature:
                case JMicronDiskStatus.InitRaidInfo:
                // PortErrorStatus is a flag set, so combinations of the benign flags must each be
                // listed. Damage flags are checked before the switch; any other mix hits default
                // and is reported as OK.
                case JMicronDiskStatus.GetSignature | JMicronDiskStatus.InitRaidInfo:
                case JMicronDiskStatus.UpdateRaidInfoRead:
                case JMicronDiskStatus.GetSignature | JMicronDiskStatus.UpdateRaidInfoRead:
                case JMicronDiskStatus.InitRaidInfo | JMicronDiskStatus.UpdateRaidInfoRead:
                case JMicronDiskStatus.GetSignature | JMicronDiskStatus.InitRaidInfo | JMicronDiskStatus.UpdateRaidInfoRead:
                case JMicronDiskStatus.UpdateRaidInfoWrite:
                case JMicronDiskStatus.UpdateRaidLogInfo:
                case JMicronDiskStatus.GetSmartInfo:
                case JMicronDiskStatus.Page0NullMember:
                case JMicronDiskStatus.Page1NullMember:
                default:
                    return DiskStatus.OK;
                case JMicronDiskStatus.DiskDamaged:
                case JMicronDiskStatus.BadSector:
                case JMicronDiskStatus.Page0AreaDamaged:
                case JMicronDiskStatus.Page1AreaDamaged:
                case JMicronDiskStatus.Page0InfoBadSector:
                case JMicronDiskStatus.Page1InfoBadSector:
                    return DiskStatus.Error;
            }
        }

        /// <summary>
        /// Only the raw levels 0, 1, 5 and 10 are recognized; any other byte gives Unknown.
        /// </summary>
        private RaidArrayType MapRaidArrayType(byte raidLevel)
        {
            switch (raidLevel)
            {
                case 0:
                    return RaidArrayType.Raid0;
                case 1:
                    return RaidArrayType.Raid1;
                case 5:
                    return RaidArrayType.Raid5;
                case 10:
                    return RaidArrayType.Raid10;
                default:
                    return RaidArrayType.Unknown;
            }
        }

        /// <summary>
        /// Each nibble is printed as a decimal number, with the top one before the dot: 0x1234
        /// gives v1.234. A nibble above 9 prints as two digits, so 0x1A00 gives v1.1000.
        /// </summary>
        private static string ParseFirmwareVersion(ushort fwVerPacked)
        {
            return "v" + ((fwVerPacked & 0xF000) >> 0xc) + "." + ((fwVerPacked & 0xf00) >> 8) + ((fwVerPacked & 240) >> 4) + (fwVerPacked & 15);
        }

        /// <summary>
        /// Splits the packed value into four nibbles printed in decimal, two on each side of a
        /// slash: 0x1234 gives 12/34.
        /// </summary>
        private static string ParseFirmwareDate(ushort fwDatePacked)
        {
            return "" + ((fwDatePacked & 0xF000) >> 0xc) + ((fwDatePacked & 0xf00) >> 8) + "/" + ((fwDatePacked & 240) >> 4) + (fwDatePacked & 15);
        }
    }
}
