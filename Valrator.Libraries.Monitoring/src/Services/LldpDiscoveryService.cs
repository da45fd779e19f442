using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Binding;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch.Lldp;
using LogLevel = Valrator.Libraries.CoreFramework.LogLevel;

namespace Valrator.Libraries.Monitoring.Services
{
    public class LldpDiscoveryService : FrameworkServiceBase, ILldpDiscoveryService
    {
        #region Private Members
        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;

        private readonly Dictionary<PhysicalAddress, LldpDiscoveredDevice> discoveredDevices;

        private LldpDeviceLocator _deviceLocator;
        private bool _isRunning;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public LldpDiscoveryService(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));

            //initialize cache
            discoveredDevices = new Dictionary<PhysicalAddress, LldpDiscoveredDevice>();

            //this service doesn't work on the FA3, ignore this class if its running on the FA3
            if (_unitKeyService.UnitType == UnitType.FlexAppliance3)
                return;

            var expireInterval = TimeSpan.FromMinutes(5);

            var serviceSubscription = _appStateService
               .WhenValueChanged(ss => ss.AppState)
               .ObserveOn(Scheduler.Default) //explicitly run this on a background thread
               .Replay(1) //caches the last result so new subscribers can use it without going back to DB
               .RefCount()
               .Where(appState => appState >= AppState.XStreamInitialized)
               .Take(1) //Only enabling once AppState is sufficiently initialized
               .Do(_ =>
               {
                   //listen for the LLDP device
                   _deviceLocator = new LldpDeviceLocator();
                   _deviceLocator.DeviceAvailable += deviceLocator_DeviceAvailable;
                   _deviceLocator.StartListeningForNotifications();
               })
               .Select(_ => expireInterval)
               .Log(_logger, LogLevel.Information, "Searching for LLDP devices and removing expired devices from cache every {interval}.")
               .Select(interval => interval != TimeSpan.Zero
                   ? Observable.Interval(interval)
                   : Observable.Never<long>())
               .Switch()
               .Where(_ => !_isRunning) //wake every 5 min, but skip this time it isn't running
               .Do(_ => _isRunning = true)
               .Do(_ => RemoveExpiredDevices())
               .Do(_ => _isRunning = false)
               .Subscribe
               (
                   _ => { }, 
                   ex => { _logger.Log(LogLevel.Critical, ex, $"Unable to discover LLDP devices."); }, 
                   () => { }
               );
           
            RegisterForDispose(new IDisposable[]
            {
                serviceSubscription,
                Disposable.Create(() =>
                {
                    if (_deviceLocator != null)
                    {
                        _deviceLocator.StopListeningForNotifications();
                        _deviceLocator.DeviceAvailable -= deviceLocator_DeviceAvailable;
                        _deviceLocator.Dispose();
                    }
                }),
            });
        }

        public IList<LldpDiscoveredDevice> GetDiscoveredDevices()
        {
            lock (discoveredDevices)
            {
                var devices = discoveredDevices.Values.ToList();
                return devices;
            }
        }

        private bool DiscoveredDeviceFilter(LldpDiscoveredDevice device)
        {
            return true;
        }

        //Add or update entry in discoveredDevices, then filter if necessary
        public LldpDiscoveredDevice AddOrUpdateCachedDevice(LldpDiscoveredDevice device)
        {
            lock (discoveredDevices)
            {
                //Entry exists?  Update existing entry instead of overwriting it
                if (discoveredDevices.TryGetValue(device.MacAddress, out LldpDiscoveredDevice existingDevice))
                {
                    //Only overwrite the RH properties if the packet contained those pieces of info
                    //Doing this because some (never in same packet) split their desc/name/data into different types, not sure why..
                    if (device.ManagementAddress != null)
                        existingDevice.ManagementAddress = device.ManagementAddress;
                    if (device.ManagementAddressV6 != null)
                        existingDevice.ManagementAddressV6 = device.ManagementAddressV6;
                    if (device.SystemName != null)
                        existingDevice.SystemName = device.SystemName;
                    if (device.PortDescription != null)
                        existingDevice.PortDescription = device.PortDescription;
                    if (device.SystemDescription != null)
                        existingDevice.SystemDescription = device.SystemDescription;
                    if (device.PortName != null)
                        existingDevice.PortName = device.PortName;
                    if (device.IsNetworkBridge)
                        existingDevice.IsNetworkBridge = device.IsNetworkBridge;
                    if (device.IsTelephone)
                        existingDevice.IsTelephone = device.IsTelephone;

                    //update this every time
                    existingDevice.LastRefresh = device.LastRefresh;
                    
                    return existingDevice;
                }

                //New entry, add to local cache
                device.DiscoveredAt = DateTimeOffset.UtcNow;
                discoveredDevices[device.MacAddress] = device;
                return device;
            }
        }

        private void RemoveExpiredDevices()
        {
            lock (discoveredDevices)
            {
                try
                {
                    var expireDevices = discoveredDevices.Values.Where(d => d.IsExpired).ToList();
                    foreach (var device in expireDevices)
                    {
                        discoveredDevices.Remove(device.MacAddress);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Critical, ex, $"Error while removing expired Lldp device: {ex.Message}");
                }
            }
        }

        private void deviceLocator_DeviceAvailable(object sender, LldpDeviceLocator.DeviceAvailableEventArgs e)
        {
            var discoveredDevice = e.DiscoveredDevice;
            _logger.Log(LogLevel.Debug, $"on[{e.IncomingInterfaceAddress} -- {discoveredDevice.SystemName} - isBridge ? {discoveredDevice.IsNetworkBridge} - {discoveredDevice.MacAddress} - {discoveredDevice.ManagementAddress} - {discoveredDevice.PortName} ");

            //if the device doesn't pass the filter, skip and next packet will update it
            if (!DiscoveredDeviceFilter(discoveredDevice))
                return;

            //if the packet is too recent, it was probably a response from another device
            if (discoveredDevices.TryGetValue(discoveredDevice.MacAddress, out var existingDevice) == true && existingDevice.LastRefresh + TimeSpan.FromSeconds(2) > DateTime.UtcNow)
            {
                return;
            }
            AddOrUpdateCachedDevice(discoveredDevice);
        }
    }
}
