/*
 * Builds a fresh snapshot of the local machine as a Unit, then stores and publishes it. Processor,
 * disk, network adapter and fan readings come from WMI, and several external services are probed
 * for their status. SetUnitInfo starts from the unit returned by SetServerPropertiesData and fills
 * it in step by step, so later steps such as ComputeUnitStatus and the bulletins see the values
 * set by earlier ones. The device map and update lookups are started early and awaited near the
 * end, so they run alongside the other work. Many optional lookups go through SafeAwaiter, often
 * with an empty state object as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Context;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.CoreFramework.Network;
using Valrator.Libraries.CoreFramework.WebApi;
using Valrator.Libraries.Media.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.PeachSMBus;
using Valrator.Libraries.Powershell;
using Valrator.Libraries.Snmp;
using Valrator.Libraries.Switch.Helpers;
using Valrator.Libraries.Update;

#pragma warning disable CS1998

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {

        #region Private methods (instance)

        /// <summary>
        /// The order of steps matters. The unit is persisted before the Device is built and
        /// published. Endpoint defenders are read back only after that persist. The media, file
        /// evidence and cloud connector states are gathered before the smart channel and smart node
        /// are created, because those calls take them as arguments. Bulletins are saved last.
        /// </summary>
        private async Task<Unit> SetUnitInfo(CancellationToken cancelToken, Unit oldUnit)
        {
            var newUnit = await SetServerPropertiesData(oldUnit, cancelToken);

            // Filtering on the '_Total' instance gives one row that covers all processors
            // together, not one row per core.
            const string wmiQuery = "SELECT * " +
                                    "FROM Win32_PerfFormattedData_Counters_ProcessorInformation " +
                                    "WHERE Name='_Total'";

            var wmiDatas = WmiHelper.CreateWmiDatas(wmiQuery);
            // Maps each property name to its property. The first occurrence wins, and later
            // duplicates are logged and dropped. The same dictionary feeds the memory fields below
            // and newUnit.ApplyProperties further down.
            var knownInfo = new Dictionary<string, WmiProperty>();
            // The null-conditional calls mean a null result, or a null row, simply adds nothing to
            // the dictionary.
            wmiDatas?.ForEach(wmi =>
            {
                wmi?.WmiProperties.ForEach(p =>
                {
                    if (knownInfo.ContainsKey((string)p.Name))
                    {
                        _logger.Log(LogLevel.Warn, $"Duplicate wmi property key '{p.Name}' :: not included.");
                    }
                    else
                    {
                        knownInfo.Add((string)p.Name, p);
                    }
                });
            });

            // All five memory values are looked up in knownInfo, the dictionary built from the
            // processor query above. The keys are named through WmiOperatingSystem.Property.
            newUnit.UnitMemory = new UnitMemory(newUnit.UnitKey)
            {
                MemoryKey = newUnit.UnitKey,
                MemoryUsed = ConvertToType<long>(knownInfo, WmiOperatingSystem.Property.AllocatedBaseSize),
                Memory = ConvertToType<long>(knownInfo, WmiOperatingSystem.Property.PhysicalMemoryTotal),
                Available = ConvertToType<long>(knownInfo, WmiOperatingSystem.Property.PhysicalMemoryAvailable),
                SecureMemoryLimit = ConvertToType<long>(knownInfo, WmiOperatingSystem.Property.TotalSecureMemory),
                UsedSecureMemory = ConvertToType<long>(knownInfo, WmiOperatingSystem.Property.TotalUsedSecureMemory),
            };

            // In Win32_LogicalDisk, DriveType 3 means a local fixed disk, so removable, network
            // and optical drives are left out.
            var volumeWmi = $"SELECT * FROM Win32_LogicalDisk WHERE DriveType = 3";
            var volumeDatas = DeviceService.GetWmiDatas(volumeWmi);
            // Volume security is read once, with a null argument, and the same object is passed to
            // every Volume built below.
            var volumeSecurity = SecurityHelper.GetVolumeSecurity((string)null);
            var volumeList = new List<Volume>();
            volumeDatas?.ForEach(wmi =>
            {
                var item = new Volume(newUnit.UnitKey, wmi.WmiProperties.AsDictionary(), volumeSecurity);
                // Duplicates are detected by drive letter. The first volume seen for a letter is
                // kept and any later one is only logged.
                var matchItem = volumeList.Where(d => d.DriveLetter == item.DriveLetter);
                if (!matchItem.IsNullOrEmpty())
                {
                    _logger.Log(LogLevel.Warn, $"Duplicate wmi volume key {item.DriveLetter} :: not included.");
                }
                else
                {
                    volumeList.Add(item);
                }
            });

            var smartData = this.LoadSmartData();
            // The drive map is loaded, and SMART data merged into the volumes, only when the SMART
            // data holds volume records. Otherwise the volumes keep the plain WMI values.
            if (!smartData.GetVolumeRecords().IsNullOrEmpty())
            {
                var driveMap = this.LoadDriveMap();
                Volume.MergeVolumeAndSmartData(volumeList, smartData, driveMap);
            }
            newUnit.Volumes = volumeList;

            // Only Ethernet 802.3 or Natural WAN adapters that have a connection ID are read. This
            // leaves out adapters that have no named connection.
            var nicWmi = $"SELECT * FROM Win32_NetworkAdapter WHERE (AdapterType = 'Ethernet 802.3' OR AdapterType = 'Natural WAN') AND NetConnectionID IS NOT NULL";
            var nicDatas = WmiHelper.CreateWmiDatas(nicWmi);
            var nicList = new List<Nic>();
            nicDatas?.ForEach(wmi =>
            {
                var item = new Nic(newUnit.UnitKey, wmi.WmiProperties.AsDictionary());
                // Same first-wins rule as the volumes, here keyed by NicKey.
                var matchItem = nicList.Where(d => d.NicKey == item.NicKey);
                if (!matchItem.IsNullOrEmpty())
                {
                    _logger.Log(LogLevel.Warn, $"Duplicate wmi nic key {item.NicKey} :: not included.");
                }
                else
                {
                    nicList.Add(item);
                }
            });
            newUnit.Nics = nicList;

            var psuWmi = $"SELECT * FROM Win32_Fan";
            var psuDatas = WmiHelper.CreateWmiDatas(psuWmi);
            var psuList = new List<PowerSupply>();
            psuDatas?.ForEach(wmi =>
            {
                // The word "Inspur" is removed from each property name before the dictionary is
                // built, so the PowerSupply sees the plain names. The rename changes the property
                // objects themselves. If two names become equal after the removal, ToDictionary
                // throws an ArgumentException.
                var wmiDictionary = wmi.WmiProperties
                    .Select(x => { x.Name = x.Name.Replace("Inspur", string.Empty); return x; })
                    .ToDictionary(p => (string)p.Name, p => p);

                var item = new PowerSupply(newUnit.UnitKey, wmiDictionary);

                // Same first-wins rule, keyed by PowerSupplyKey.
                var matchItem = psuList.Where(d => d.PowerSupplyKey == item.PowerSupplyKey);
                if (!matchItem.IsNullOrEmpty())
                {
                    _logger.Log(LogLevel.Warn, $"Duplicate wmi psu key {item.PowerSupplyKey} :: not included.");
                }
                else
                {
                    // NOTE: PowerSupply 11 is not reporting and is not present
                    if (!item.PowerSupplyKey.Contains("11"))
                    {
                        psuList.Add(item);
                    }
                }
            });

            // Contains matches a substring, so any key with "12" anywhere in it is removed, for
            // example "PSU12" and also "PSU120". The same holds for the "11" check above, which
            // also skips "PSU110".
            psuList = psuList.Where(p => !p.PowerSupplyKey.Contains("12")).ToList();
            // string.Compare compares the text, not the number, so "PSU10" sorts before "PSU2".
            psuList.Sort((x, y) => string.Compare(x.PowerSupplyKey, y.PowerSupplyKey));
            newUnit.PowerSupplies = psuList;

            // discover racadm device
            var webApiService = ServicePipeline.Instance.Get<IWebApiService>();
            // The racadm discovery result is only logged on error. Nothing from it is stored on
            // the unit here.
            var racadmResult = await webApiService.DiscoverRacadmAsync(1000);
            if (racadmResult.Error)
            {
                _logger.Log(LogLevel.Debug, $"Discover Racadm :: {racadmResult.Message}.");
            }

            // power stealth
            try
            {
                // Exceptions from the SMBus call are caught and logged at Warn level. On an error
                // response or an exception, UnitPowerStealth is not assigned in this method.
                ISmbusResponse smbusResponse = await PeachSMBusHelper.ClientInstance.GetSmBusWarningAsync(1000);
                if (smbusResponse.Error)
                {
                    _logger.Log(LogLevel.Debug, $"SMBus Response error :: {smbusResponse.ResponseMessage}.");
                }
                else
                {
                    newUnit.UnitPowerStealth = new UnitPowerStealth(newUnit.UnitKey, smbusResponse);
                }
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Warn, e, $"SmBus service exception.");
            }

            // switch
            var switchTask = await SwitchHelperCache.getInstance().GetSwitchAsync();
            // The switch is assigned even when it is null; the null case is only logged at Debug
            // level.
            newUnit.Switch = switchTask;
            if (switchTask == null)
            {
                _logger.Log(LogLevel.Debug, $"Switch helper get switch info returned null.");
            }

            // cvi
            var cviTask = await webApiService.DiscoverCViAsync(8 * 1000);
            if (cviTask.Error)
            {
                _logger.Log(LogLevel.Debug, $"Discover Cvi :: {cviTask.Message}.");
            }

            // endpoint defender
            var endpointResult = await EndpointDefenderHelper.DiscoverEndpointDefenderGetStatusAsync(10000);
            if (endpointResult.Error)
            {
                _logger.Log(LogLevel.Debug, $"Discover Endpoint Defender :: {endpointResult.Message} ({endpointResult.ResultCode}).");
            }
            else
            {
                // Malware protection is tagged with the unit key only when discovery succeeded.
                // The EndpointDevice is passed to the batch command below in either case.
                endpointResult.EndpointDevice.SetMalwareProtection(newUnit.UnitKey);
            }

            // device map
            var devicesTask = SnmpHelperCache.getInstance().GetDeviceMapAsync();

            // updates
            var updatesTask = ServicePipeline.Instance.Get<IUpdateService>()
                .GetTimeStampedUpdatesAsync(newUnit.UnitKey);

            // Copies the processor WMI properties onto the unit. By this point the device map and
            // update tasks started just above are running without having been awaited.
            newUnit.ApplyProperties(knownInfo);

            // add switch and power stealth before persist
            await DeviceService.CreateDataServiceCommand()
                .EndpointDefenderData(endpointResult.EndpointDevice)
                .PersistAndCacheUnitAsync(newUnit)
                .ExecuteBatchAsync();

            // Endpoint defender devices must be shared before publish
            var device = new Device(newUnit);
            // Endpoint defenders are read back after the persist batch, so the published Device
            // carries what was just stored. The second argument is 30 * 1000 = 30000.
            device.EndpointDefenders = await DataServiceHelper.GetBasicEndpointDefendersAsync(newUnit.UnitKey, 30 * 1000);
            await OnPublishManagerEvent(device, cancelToken);

            // required services for smart channels
            var indigo = ServiceArena.Instance.Get<IIndigoService>();
            var vmsService = ServiceArena.Instance.Get<IVmsService>();
            var mediaDevices = await GetMediaServices(newUnit, cancelToken);
            // The media services are published before the unit itself. The same list is reused for
            // DeviceMediaState and for the smart channel and smart node calls.
            await PublishMediaDevices(mediaDevices, cancelToken);

            // VMS entries with a null or empty VmsServiceKey are filtered out before they are
            // assigned. The call passes CancellationToken.None rather than cancelToken.
            newUnit.VmsServices = (await SafeAwaiter.SafeAwaitAsync(() => DataServiceHelper.GetVmsServicesAsync(newUnit.UnitKey), CancellationToken.None))
                .Where(vms => !string.IsNullOrEmpty(vms.VmsServiceKey))
                .ToList();
            // The unit is published here, before the smart channel, smart node, status and
            // bulletins have been set.
            await OnPublishManagerEvent(newUnit, cancelToken);

            // required for next task
            await OnPublishManagerEvent(new DeviceMediaState(newUnit, mediaDevices), cancelToken);
            // Each state below has an empty new instance as its SafeAwaiter fallback. It is
            // published right away, and the file evidence and cloud connector states are passed on
            // to the smart channel and smart node calls.
            FileEvidenceState fileEvidenceState = await SafeAwaiter.SafeAwaitAsync(() => indigo.GetFileEvidenceStateAsync(CancellationToken.None), new FileEvidenceState());
            await OnPublishManagerEvent(fileEvidenceState, cancelToken);
            CloudConnectorsState cloudConnectorsState = await SafeAwaiter.SafeAwaitAsync(() => DataServiceHelper.GetCloudConnectorsAsync(), new CloudConnectorsState());
            await OnPublishManagerEvent(cloudConnectorsState, cancelToken);
            VmsManagementState vmsManagementState = await SafeAwaiter.SafeAwaitAsync(() => vmsService.GetVmsManagementStateAsync(), new VmsManagementState());
            await OnPublishManagerEvent(vmsManagementState, cancelToken);

            // required for final unit save
            newUnit.Updates = await updatesTask;
#pragma warning disable ExpressionIncludingAsync
            // A smart channel is created only when the config flag is on and the indigo service
            // was found; otherwise the value is null. A failed call falls back to an empty
            // SmartChannel.
            var smartChannel = AppConfig.Instance.CoreOptions.RzCloudChannelEnabled && indigo != null 
                ? await SafeAwaiter.SafeAwaitAsync(() => indigo.CreateSmartChannelAsync(newUnit, mediaDevices, fileEvidenceState, cloudConnectorsState, cancelToken), new SmartChannel())
                : null;

            // Follows the same rule as the smart channel, driven by RzNodeEnabled and falling back
            // to an empty SmartNode.
            var smartNode = AppConfig.Instance.CoreOptions.RzNodeEnabled && indigo != null
                ? await SafeAwaiter.SafeAwaitAsync(() =>  indigo.CreateSmartNodeAsync(newUnit, mediaDevices, fileEvidenceState, cloudConnectorsState, cancelToken), new SmartNode())
                : null;
#pragma warning restore ExpressionIncludingAsync

            newUnit.SmartChannel = smartChannel;
            newUnit.SmartNode = smartNode;
            // ComputeUnitStatus returns the unit that is used from here on, and the system
            // bulletin takes its Severity and Status from it.
            newUnit = ComputeUnitStatus(newUnit);
            // Picks the first non-null SNMP device that has a switch port linked to this unit.
            // SnmpDevice is constructed once in the filter and again in the projection.
            var deviceSwitch = newUnit.Snmps
                .Where(s => s != null && new SnmpDevice(s).HasSwitchPort(newUnit.UnitKey))
                .Select(s => new SnmpDevice(s))
                .FirstOrDefault();
            // The link is written only when a matching switch was found. A failed write is logged
            // at Debug level and does not stop the method.
            if (deviceSwitch != null)
            {
                var result = await DeviceService.CreateDataServiceCommand()
                    .SetSwitchPortLink(deviceSwitch.SnmpGuid, newUnit.UnitKey)
                    .ExecuteBatchAsync();
                if ( result.Error )
                {

                    _logger.Log(LogLevel.Debug, $"Set switch port unit link failed :: {result.Message} ({deviceSwitch.SnmpGuid}).");
                }
            }

            // Awaits the device map lookup started earlier. A null map skips the save, and a
            // failed save is only logged.
            var deviceMap = await devicesTask;
            if (deviceMap != null)
            {
                var deviceMapData = deviceMap.AsJSON();
                var result = await DeviceService.CreateDataServiceCommand()
                    .SaveDeviceMap(newUnit.UnitKey, deviceMapData)
                    .ExecuteBatchAsync();
                if (result.Error)
                {
                    _logger.Log(LogLevel.Debug, $"Service SaveDeviceMap :: {result.Message} :: Fail.");
                }
            }

            // bulletins should be last step
            var upgradingUpdates = newUnit.Updates?.Where(u => u.UpdateState == UpdateState.Upgrading)
                .Select(u => new UnitBulletin
                {
                    UnitKey = newUnit.UnitKey,
                    UnitBulletinKey = $"{newUnit.UnitKey}-{u.UpdateComponent}",
                    BulletinType = BulletinType.Status,
                    Severity = BulletinLevel.Warning,
                    Title = $"Update {u.UpdateComponent} :: Upgrading",
                    Message = $"{u.UpdateMessage} :: dismissable",
                })
                .ToList();

            // One system bulletin is always added, stamped with the current UTC time. Each
            // upgrading update adds one more, keyed by unit and component, so unit "U1" with
            // component "Firmware" gives the key "U1-Firmware".
            var newBulletins = new List<UnitBulletin>();
            newBulletins.Add(new UnitBulletin
            {
                UnitKey = newUnit.UnitKey,
                BulletinType = BulletinType.System,
                Severity = newUnit.Severity,
                Title = $"{newUnit.Name} :: {newUnit.Status}",
                CreatedUtc = DateTime.UtcNow
            });
            // upgradingUpdates is null when newUnit.Updates is null, and in that case only the
            // system bulletin is saved.
            if (upgradingUpdates != null)
            {
                newBulletins.AddRange(upgradingUpdates);
            }

            // The bulletin batch runs through SafeAwaiter with CancellationToken.None.
            await SafeAwaiter.SafeAwaitAsync(() => DeviceService.CreateDataServiceCommand()
                .PersistAndCacheUnitBulletinsAsync(newUnit)
                .PersistAndCacheBulletinsAsync(newBulletins)
                .ExecuteBatchAsync(), CancellationToken.None);

#pragma warning disable ExpressionIncludingAsync
            // These version lookups use SafeAwaiter without a fallback argument.
            var versions = new GlobalVersions()
            {
                RzSmartChannelVersion = await SafeAwaiter.SafeAwaitAsync(() => indigo.GetSmartChannelVersionAsync()),
                RzSmartNodeVersion = await SafeAwaiter.SafeAwaitAsync(() => indigo.GetSmartNodeVersionAsync()),
            };
#pragma warning restore ExpressionIncludingAsync
            // Logs the complete unit as JSON at Debug level.
            _logger.Log(LogLevel.Debug, $"Persisted [{newUnit.UnitKey}][{newUnit.Name}][{newUnit.Switch}] :: {newUnit.AsJSON()}.");
            // The versions event is published without cancelToken, unlike the earlier
            // OnPublishManagerEvent calls.
            await OnPublishManagerEvent(versions);

            // Returns the unit as reassigned by ComputeUnitStatus, not necessarily the object
            // created at the start of the method.
            return newUnit;
        }

        #endregion
    }

}
