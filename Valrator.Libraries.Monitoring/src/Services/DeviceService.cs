/*
 * Builds the hardware inventory of a unit by querying WMI classes, RAID controller interfaces and,
 * on one unit type, an SMBus device, and maps the results into model objects such as Processor,
 * Memory, Gpu, Disk, Volume, RaidArray and Nic. As a pipeline step it stores the result of
 * GetUnitAsync on the pipeline data and logs any failure instead of stopping the pipeline.
 * GetDisks combines filtered WMI physical drives with disks reported by each RAID interface. On
 * SdCore17 units it then reads locate LED bits and writes per-disk fault and RAID status bits back
 * over SMBus. The query methods build their results from fresh queries on each call and set no
 * fields.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly IEndpointDefenderService _endpointDefenderService;
        private readonly ISMBusService _smbusService;
        private readonly ISnmpDeviceService _snmpDeviceService;
        private readonly IOuiLookupService _ouiLookupService;
        private readonly IScanService _scanService;
        
        /// <summary>
        /// Every dependency is required, and any null argument throws ArgumentNullException, so the
        /// fields are never null after construction.
        /// </summary>
        public DeviceService(Logger logger, IUnitKeyService unitKeyService, ISettingsService settingsService, IEndpointDefenderService endpointDefenderService, IScanService scanService, ISMBusService smbusService, ISnmpDeviceService snmpDeviceService, IOuiLookupService ouiLookupService) : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _endpointDefenderService = endpointDefenderService ?? throw new ArgumentNullException(nameof(endpointDefenderService));
            _smbusService = smbusService ?? throw new ArgumentNullException(nameof(smbusService));
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _snmpDeviceService = snmpDeviceService ?? throw new ArgumentNullException(nameof(snmpDeviceService));
            _ouiLookupService = ouiLookupService ?? throw new ArgumentNullException(nameof(ouiLookupService));
        }

        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Debug, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");
            return await RunPipelineStepAsync(async (upd, ct) =>
            {
                
                // Any exception from GetUnitAsync is logged, and the step still returns upd, so the
                // pipeline goes on; upd.Unit keeps whatever value it held before.
                try
                {
                    // The previous unit from the pipeline data is passed in, while the public
                    // overload below passes null.
                    upd.Unit = await GetUnitAsync(upd.OldUnit, ct).ConfigureAwait(false);

                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Exception, ex, "Unable to gather unit information");
                }
                
                return upd;
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates to the two-argument overload with no previous unit.
        /// </summary>
        public Task<Unit> GetUnitAsync(CancellationToken cancelToken = default)
        {
            return GetUnitAsync(null, cancelToken);
        }

        /// <summary>
        /// Returns one or two processors, queried separately by DeviceID CPU0 and CPU1, so any
        /// further sockets are not reported.
        /// </summary>
        public IList<Processor> GetProcessors()
        {
            List<Processor> processors = new List<Processor>();

            // CPU0 is always present, in the DB CPU0 always a key
            var cpu0 = WmiUtility.GetWmiProperties(null, "Win32_Processor", "DeviceID", "CPU0").ToDictionary(p => p.Name);
            // If the CPU0 query returns no properties, the dictionary indexer throws
            // KeyNotFoundException, because no emptiness check guards this entry.
            processors.Add(new Processor()
            {
                ProcessorKey = "CPU0",
                Name = cpu0["Name"].ToString(),
                Status = ProcessorStatus.Ok,
                ClockSpeed = Convert.ToInt64(cpu0["MaxClockSpeed"].Value),
                PhysicalCores = Convert.ToInt32(cpu0["NumberOfCores"].Value),
                LogicalCores = Convert.ToInt32(cpu0["NumberOfLogicalProcessors"].Value)
            });

            // An empty result for CPU1 produces an empty dictionary, so Any() is false and only
            // CPU0 is returned.
            var cpu1 = WmiUtility.GetWmiProperties(null, "Win32_Processor", "DeviceID", "CPU1").ToDictionary(p => p.Name);
            if (cpu1.Any())
            {
                processors.Add(new Processor()
                {
                    ProcessorKey = "CPU1",
                    Name = cpu1["Name"].ToString(),
                    Status = ProcessorStatus.Ok,
                    ClockSpeed = Convert.ToInt64(cpu1["MaxClockSpeed"].Value),
                    PhysicalCores = Convert.ToInt32(cpu1["NumberOfCores"].Value),
                    LogicalCores = Convert.ToInt32(cpu1["NumberOfLogicalProcessors"].Value)
                });
            }

            return processors;
        }

        public Memory GetMemory()
        {
            // Each entry in the dictionary is one installed memory module.
            var memories = WmiUtility.GetWmiPropertyDict("Win32_PhysicalMemory");
            
            // Capacity is the byte sum of every module's Capacity property, and Quantity is the
            // number of modules found.
            var mem = new Memory()
            {
                MemoryKey = "Memory",
                Status = MemoryStatus.Ok,
                Capacity = memories.Values.Sum(pp => Convert.ToInt64((pp.Find(p => p.Name == "Capacity").Value))),
                Quantity = memories.Count
            };
            // Integer division truncates, so 17179869184 bytes gives "16 GB", and 1610612736 bytes
            // (1.5 GiB) gives "1 GB".
            mem.Name = $"{mem.Capacity / 1024 / 1024 / 1024} GB";

            return mem;
        }

        /// <summary>
        /// Returns null rather than an empty list when no controller qualifies, so callers must
        /// handle null; otherwise the list is sorted by ascending memory.
        /// </summary>
        public IList<Gpu> GetGpus()
        {
            var gpuInfos = WmiUtility.GetWmiPropertyDict("Win32_VideoController");
            var gpus = new List<Gpu>();
            
            foreach (var gpuInfo in gpuInfos)
            {
                var gpu = gpuInfo.Value.ToDictionary(p => p.Name);
                // Only the property object is checked for null here, not its Value;
                // Convert.ToInt64 on a null Value yields 0, so such a GPU is kept with zero
                // memory.
                if (gpu.ContainsKey("AdapterRAM") && gpu["AdapterRAM"] != null)
                {
                    var currentGpu = new Gpu()
                    {
                        GpuKey = gpu["DeviceID"].ToString(),
                        Name = gpu["Name"].ToString(),
                        Status = GpuStatus.Ok,
                        Memory = Convert.ToInt64(gpu["AdapterRAM"].Value)
                    };

                    // For this exact name and reported byte count, the memory is overwritten with
                    // the fixed value on the next line; any other reading is left unchanged.
                    if(currentGpu.Name == "NVIDIA Quadro RTX 4000" && currentGpu.Memory == 4293918720)
                    {
                        currentGpu.Memory = 8589934592;
                    }

                    // Resolution is set only when both dimensions exist, are non-null and are
                    // positive, for example 1920 and 1080 give "1920 x 1080"; otherwise it stays
                    // unset.
                    if (gpu.ContainsKey("CurrentHorizontalResolution") && gpu.ContainsKey("CurrentVerticalResolution")
                        && gpu["CurrentHorizontalResolution"].Value != null && gpu["CurrentVerticalResolution"].Value != null
                        && Convert.ToInt64(gpu["CurrentHorizontalResolution"].Value) > 0
                        && Convert.ToInt64(gpu["CurrentVerticalResolution"].Value) > 0)
                    {
                        currentGpu.Resolution = $"{gpu["CurrentHorizontalResolution"].Value} x {gpu["CurrentVerticalResolution"].Value}";
                    }
                    
                    gpus.Add(currentGpu);
                }
            }

            return gpus.Count > 0 ? gpus.OrderBy(g => g.Memory).ToList() : null;
        }

        public IList<Disk> GetDisks()
        {
            
            var diskEntries = new List<Disk>();

            var diskWmis = WmiUtility.GetWmiPropertyDict("Win32_DiskDrive")
                // order the enumerable by the dictionary key, which represents the ordinal value of the Win32_DiskDrive .Index value
                .OrderBy(kvp => kvp.Key)
                // select the list of WmiProperty, which is the actual data for the DiskDrive
                .Select(kvp => kvp.Value);

            foreach (var diskWmi in diskWmis)
            {
                // Values are kept as object so that the null checks further down act on the raw
                // WMI value; the filter checks call ToString without a null check, so a null
                // InterfaceType, MediaType or Caption throws here.
                var disk = diskWmi.ToDictionary(p => p.Name, p => (object)p.Value);

                // Ignore USB drives of any kind
                if (disk["InterfaceType"].ToString() == "USB")
                    continue;

                // ignore external disk media
                if (disk["MediaType"].ToString() == "External hard disk media")
                    continue;


                // ignore hardware RAID logical disks
                if (disk["Caption"].ToString().ToLower().Contains("raid"))
                    continue;
                // hi-points PCIE cards identify themselves as hptn.  each individual disk is a one-disk array in this version
                if (disk["Caption"].ToString().ToLower().StartsWith("hpt"))
                    continue;
                // MSCC RAID controller logical volumes
                if (disk["Caption"].ToString().ToLower().StartsWith("mscc logical volume scsi"))
                    continue;
                // Each Caption check lowercases first, so the lowercase literals match whatever
                // casing the driver reports; matching drives are skipped and never added.
                if (disk["Caption"].ToString().ToLower().StartsWith("adaptec logical volume scsi"))
                    continue;

                if (disk["Caption"].ToString().ToLower().StartsWith("dellboss vd"))
                    continue;

                if(disk["Caption"].ToString().ToLower().StartsWith("dell perc"))
                    continue;

                var currentDisk = new Disk();
                // The key prefers the trimmed serial number, then the trimmed DeviceID, then
                // "N/A".
                currentDisk.DiskKey = disk["SerialNumber"]?.ToString().Trim() ?? (disk["DeviceID"]?.ToString().Trim() ?? "N/A");
                // Strips the suffix, so "Model ATA Device" becomes "Model", and ModelName below
                // copies this trimmed value.
                currentDisk.Name = disk["Caption"].ToString().Replace(" ATA Device", "");
                currentDisk.Status = DiskStatus.OK;
                currentDisk.SerialNumber = disk["SerialNumber"]?.ToString().Trim() ?? "N/A";
                currentDisk.Firmware = disk["FirmwareRevision"]?.ToString();
                currentDisk.Type = DiskType.Unknown;
                // Index 0 maps to bay -1, and any other index is used as is; a null Index also
                // converts to 0 and so gives -1.
                currentDisk.Bay = Convert.ToInt32(disk["Index"]) == 0 ? -1 : Convert.ToInt32(disk["Index"]);
                currentDisk.ScsiBusId = Convert.ToInt32(disk["SCSIBus"]);
                currentDisk.ScsiTargetId = Convert.ToInt32(disk["SCSITargetId"]);
                currentDisk.Capacity = Convert.ToInt64(disk["Size"]);
                currentDisk.ModelName = currentDisk.Name;

                // Status was set to OK above, and SetDiskStatus receives the PNP device id after
                // all other fields are filled.
                SetDiskStatus(currentDisk, disk["PNPDeviceID"].ToString());

                diskEntries.Add(currentDisk);
            }

            // If there is a configured RAID controller, add disks from it.
            var raidInterfaces = GetRaidInterfaces();
            // RAID controller disks are appended after the WMI disks, so the WMI order by Index
            // comes first.
            foreach (var raidInterface in raidInterfaces)
            {
                var raidDisks = raidInterface.GetDisks();

                foreach (var raidDisk in raidDisks)
                {
                    // SMART attributes are fetched only when the list exists and is empty; a null
                    // SmartData makes the comparison false and is left null.
                    if (raidDisk.SmartData?.Count == 0)
                    {
                        raidDisk.SmartData = raidInterface.GetSmartAttributes(raidDisk);
                    }
                }
                diskEntries.AddRange(raidDisks);
            }

            // The LED block runs only on SdCore17 units with no Adaptec controller present; on
            // other units the disk list is returned unchanged.
            if (_unitKeyService.UnitType == UnitType.SdCore17 && _smbusService != null && !Raid.AdaptecRaidInterface.ControllerExists)
            {
                try
                {
                    var drive_leds = new byte[1];

                    // In each two-byte buffer the first byte stays fixed and the second collects
                    // one bit per SCSI target, starting at zero before the loop.
                    var drive_data = new byte[] { 0x44, 0 };
                    var drive_mask = new byte[] { 0x46, 0 };

                    // drive_leds[0] is then read as a bit set with bit 0 for target 4, bit 1 for
                    // target 5, and so on.
                    _smbusService.ReadTelementryRegister(0xc0, 0x42, 1, drive_leds);

                    foreach (var disk in diskEntries)
                    {
                        // we only care about SCSI targets 4-7 for device index
						// SCSI Device index is based on the controller's configuration (UUP, Flex per core, dumb, etc)
                        if(disk.ScsiBusId != null && disk.ScsiTargetId != null)
                        {
	                        // Only disks on bus 0 are mapped to bays; each check uses lifted
	                        // nullable arithmetic, which is why both ids were tested for null
	                        // first.
	                        if (disk.ScsiBusId == 0)
	                        {
	                            // Subtraction binds tighter than the shift, so target 6 tests bit
	                            // 2 (mask 4) and gets bay 3, and target 4 gets bay 1.
	                            disk.Locate = (drive_leds[0] & (1 << disk.ScsiTargetId - 4)) > 0;
	                            disk.Bay = disk.ScsiTargetId.Value - 3;
	                        }
	                        else
	                        {
	                            // Disks on any other bus lose their bay and are marked Offline, so
	                            // the following block also sets their target bit in drive_data[1].
	                            disk.Bay = -1;
	                            // Warning or Offline disks set bit (target − 4) in drive_data[1];
	                            // for targets below 4 the negative shift count wraps to its low
	                            // five bits and the byte cast drops the result, so no bit is set.
	                            disk.Status = DiskStatus.Offline;
	                        }
	
							// Build the upper control byte
	                        if (disk.Status == DiskStatus.Warning || disk.Status == DiskStatus.Offline)
							{
								// HACK:  Included disks that are not in the defined 4,4 layout
								// This will not work on a  RAID 0 array, but RAID 5 or better is targeted here
								// This hack will still avoid turning on the green LED for unused indices for sd-core 10s
								// bay will be 1-7, so we need to take it back down to 0
		                        drive_data[1] |= (byte)(1 << disk.ScsiTargetId - 4);  // 0 based enumeration so bay 1 is also bit 0
							}
                        
							// Only disks that belong to an array carry a parent status; other
							// disks add nothing to drive_mask.
							if (disk.ParentRaidStatus != null)
							{
		                        switch(disk.ParentRaidStatus.GetValueOrDefault())
		                        {
		                                case RaidArrayStatus.Degraded:
		                                case RaidArrayStatus.Broken:
		                                case RaidArrayStatus.Rebuilding:
		                                    // Degraded, Broken and Rebuilding arrays set the
		                                    // disk's target bit in drive_mask[1]; every other
		                                    // array status leaves it clear.
		                                    drive_mask[1] |= (byte)(1 << disk.ScsiTargetId - 4);
		                                    break;
		                        }
							}
                        }
                    }

                    // Both buffers are written once, after every disk has been processed, with
                    // drive_data first and drive_mask second.
                    _smbusService.WriteData(0xc0, drive_data, (byte)drive_data.Length);
                    _smbusService.WriteData(0xc0, drive_mask, (byte)drive_mask.Length);

                }
                catch (Exception ex)
                {
                    // A failure in the read, the loop or either write is only logged, and the disk
                    // list gathered so far is still returned.
                    _logger.Log(LogLevel.Exception, ex, "Unable to read locate status from smbus hardware");
                }
            }

            return diskEntries;
        }

        /// <summary>
        /// Lists the logical disks found on each non-USB physical drive, reached through
        /// GetLogicalOnPhysical with the drive's WMI path.
        /// </summary>
        public IList<Volume> GetVolumes()
        {
            var diskInfo = WmiUtility.GetWmiPropertyDict("Win32_DiskDrive")
                // order the enumerable by the dictionary key, which represents the ordinal value of the Win32_DiskDrive .Index value
                .OrderBy(kvp => kvp.Key)
                // select the list of WmiProperty, which is the actual data for the DiskDrive
                .Select(kvp => kvp.Value);


            var volumes = new List<Volume>();

            foreach (var disk in diskInfo)
            {
                // A drive is skipped only when it has an InterfaceType property equal to "USB";
                // drives without that property are included.
                if (!disk.Any(p => p.Name == "InterfaceType" && p.Value.ToString() == "USB"))
                {
                    // The path of the drive's first property is used as the WMI object path of
                    // that drive.
                    var logicalDisks = GetLogicalOnPhysical(disk.First().Path).Select(kvp => kvp.Value);
                    foreach (var logicalDisk in logicalDisks)
                    {
                        var ld = logicalDisk.ToDictionary(p => p.Name, p => (object)p.Value);
                        var vol = new Volume() { VolumeKey = ld["DeviceID"].ToString(), Status = VolumeStatus.Normal, DriveLetter = ld["Name"]?.ToString() ?? "", Label = ld["VolumeName"]?.ToString() ?? "" };
                        // A drive letter "C:" with label "System" gives "C: (System)", and an
                        // empty label gives just "C:".
                        vol.Name = vol.DriveLetter + (! string.IsNullOrEmpty(vol.Label) ? $" ({vol.Label})" : "");
                        // Convert.ToInt64 turns a null Size or FreeSpace into 0, for example on a
                        // drive with no media.
                        vol.Capacity = Convert.ToInt64(ld["Size"]);
                        vol.FreeSpace = Convert.ToInt64(ld["FreeSpace"]);
                        volumes.Add(vol);
                    }

                }
            }

            // The final list is sorted by VolumeKey, the logical disk DeviceID, so the per-drive
            // order is not kept.
            volumes = volumes.OrderBy((v) => v.VolumeKey).ToList();

            return volumes;
        }

        /// <summary>
        /// Concatenates the arrays from each RAID interface and returns an empty list when there
        /// are none.
        /// </summary>
        public IList<RaidArray> GetRaidArrays()
        {
            _logger.Log(LogLevel.Debug, $"Getting RAID arrays...");

            var arrays = new List<RaidArray>();
            var raidInterfaces = GetRaidInterfaces();

            foreach (var raidInterface in raidInterfaces)
            {
                arrays.AddRange(raidInterface.GetRaidArrays());
            }
            
            return arrays;
        }

        public IList<Nic> GetAllNics()
        {
            IList<Nic> nics;
            // Non-Custom units always build the same five slots in a fixed order: uplink 1, uplink
            // 2, uplink 2 fiber, SFP 1 and SFP 2.
            if (_unitKeyService.UnitType != UnitType.Custom)
            {
                nics = new List<Nic>()
                {
                    GetUplink1(_unitKeyService.UnitType, _unitKeyService.SwitchType), 
                    GetUplink2(_unitKeyService.UnitType),
                    GetUplink2Fiber(_unitKeyService.UnitType), 
                    GetSfp1(_unitKeyService.UnitType), 
                    GetSfp2(_unitKeyService.UnitType)
                };
            }
            else
            {
                nics = GetGenericNics();
            }

            // Slots that returned null are dropped, so the result can hold fewer than five NICs,
            // or none.
            return nics.Where(n => n != null).ToList();
        }

        /// <summary>
        /// Calls the core GetSwitchAsync without the unit override
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public Task<Model.Switch> GetSwitchAsync(CancellationToken cancelToken = default)
        {
            return GetSwitchAsync(null, cancelToken);
        }
    }
}
