/*
 * Polls SNMP-capable devices found by the LLDP and SSDP discovery services and keeps a MAC-keyed
 * table of what it learns about them. Once the app state reaches Configured, one timer merges the
 * two discovery lists and runs two passes over them. The first pass walks each device's LLDP
 * tables for neighbors. The second pass reads each device's system info. A second timer removes
 * expired entries from the table. Neighbors read from a device's LLDP tables are passed to the
 * LLDP discovery service through AddOrUpdateCachedDevice. The device table is guarded by locking
 * on itself, and the shared _isRunning flag makes either timer drop its tick while work is in
 * progress.
 */
using DynamicData.Binding;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Snmp;
using Valrator.Libraries.Snmp.SnmpModelAccess;
using Valrator.Libraries.Switch.Discovery;
using Valrator.Libraries.Switch.Lldp;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.Snmp;
using Valrator.Libraries.Switch.Ssdp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{

    /// <summary>
    /// All scheduling is set up in the constructor and there is no start method, so work begins as
    /// soon as an instance exists and the app state qualifies.
    /// </summary>
    public class SnmpQueryService : FrameworkServiceBase, ISnmpQueryService


    {
        /// <summary>
        /// Queried devices keyed by MAC address. The dictionary is also the lock object for every
        /// read and write here, because timer callbacks and GetQueriedDevices can run on different
        /// threads.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, SnmpQueriedDevice> _queriedDevices;
        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;
        private readonly IOidReferenceService _mibReference;
        private readonly ILldpDiscoveryService _lldpDiscoveryService;
        private readonly ISsdpDiscoveryService _ssdpDiscoveryService;
        /// <summary>
        /// Timeout in milliseconds, used only by the Get requests in SnmpQueryDeviceInfo. The
        /// neighbor query uses its own literal 1000 ms for its Get and 3000 ms for each walk.
        /// </summary>
        private readonly int SnmpTimeout;
        /// <summary>
        /// Set when a timer tick starts work and cleared when that work finishes. Both pipelines
        /// test it and drop ticks while it is set, so a slow round swallows ticks instead of
        /// queueing them.
        /// </summary>
        private bool _isRunning;

        public IList<SnmpQueriedDevice> GetQueriedDevices()
        {
            // Copies the values under the lock, so callers can enumerate the returned list while
            // the timers keep adding and removing entries.
            lock (_queriedDevices)
                return _queriedDevices.Values.ToList();
        }

        /// <summary>
        /// Checks every dependency for null. On Air units it stops there, so no timers exist and
        /// GetQueriedDevices always returns an empty list.
        /// </summary>
        public SnmpQueryService(
        Valrator.Libraries.CoreFramework.Logger logger,
         IAppStateService appStateService,
         IUnitKeyService unitKeyService,
         IOidReferenceService oidReferenceService,
         ILldpDiscoveryService lldpDiscoveryService,
         ISsdpDiscoveryService ssdpDiscoveryService)
         : base(logger)
        {

            SnmpTimeout = 1000;
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));

            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _mibReference = oidReferenceService ?? throw new ArgumentNullException(nameof(oidReferenceService));
            _lldpDiscoveryService = lldpDiscoveryService ?? throw new ArgumentNullException(nameof(lldpDiscoveryService));
            _ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));

            // Created before the Air check so GetQueriedDevices and RemoveExpiredDevices work on
            // every unit type.
            _queriedDevices = new Dictionary<PhysicalAddress, SnmpQueriedDevice>();

            // No need to query neighbors for Air units
            if (_unitKeyService.UnitType == UnitType.Air)
                return;

            // Query timer: the app-state stream is replayed and shared by both pipelines. Each
            // pipeline waits for the first state at or above Configured, then starts an
            // Observable.Interval whose first tick comes one full interval later, here 63 seconds
            // after configuration. On each tick with _isRunning clear, QueryAll runs the neighbor
            // pass over all devices. Only after that pass completes (Concat) does it run the
            // device-info pass and clear the flag.
            TimeSpan queryInterval = TimeSpan.FromSeconds(63); // ssdp is +/- 30 seconds
            // Groom timer: uses the same gating, but each tick runs RemoveExpiredDevices
            // synchronously. Because it shares _isRunning with the query pipeline, a sweep is
            // skipped while a query round is in progress.
            TimeSpan groomInterval = TimeSpan.FromMinutes(5);

            //-------------------
            // Appstate stream
            //-------------------

            var appStateStream = _appStateService
                 .WhenValueChanged(ss => ss.AppState)
                 .ObserveOn(Scheduler.Default)
                 .Replay(1)
                 .RefCount();

            //-------------------
            // Query snmp
            //-------------------
            var queryDisposable = appStateStream
                .Where(appState => appState >= AppState.Configured)
                .Take(1)
                .Select(_ => (queryInterval))
                .Log(logger: _logger, logLevel: LogLevel.Debug, "Querying SNMP devices every {interval}.")
                .Select(interval => { return interval != TimeSpan.Zero ? Observable.Interval(interval) : Observable.Never<long>(); }) // Doesn't emit if Zero interval
                .Switch() // don't run until the new interval starts.
                .Where(_ => !_isRunning)
                .Do(_ => _isRunning = true)
                .Select(_ => Observable.FromAsync(ct => QueryAll(SnmpQueryForNeighbors, ct)))
                .Concat()
                .Select(_ => Observable.FromAsync(ct => QueryAll(SnmpQueryDeviceInfo, ct)))
                .Concat()
                .Do(_ => _isRunning = false)
                .Subscribe();

            //-------------------
            // Groom list
            //-------------------

            var groomDisposable = appStateStream
                    .Where(appState => appState >= AppState.Configured)
                    .Take(1)
                    .Select(_ => (groomInterval))
                    .Log(logger: _logger, logLevel: LogLevel.Debug, "Grooming expired SNMP devices every {interval}.")
                    .Select(interval => { return interval != TimeSpan.Zero ? Observable.Interval(interval) : Observable.Never<long>(); }) // Doesn't emit if Zero interval
                    .Switch() // don't run until the new interval starts.
                    .Where(_ => !_isRunning)
                    .Do(_ => _isRunning = true)
                    .Do(_ => RemoveExpiredDevices())
                    .Do(_ => _isRunning = false)
                    .Subscribe();

            var subscription = Disposable.Create(() =>
            {
            });

            // Disposing the service through the base class disposes both subscriptions, which
            // stops the timers.
            RegisterForDispose(queryDisposable, groomDisposable, subscription);
        }


        /// <summary>
        /// Removes every entry whose IsExpired is true, holding the same lock as the readers.
        /// </summary>
        private void RemoveExpiredDevices()
        {
            lock (_queriedDevices)
            {
                try
                {
                    // ToList takes a snapshot first, because removing keys while enumerating the
                    // dictionary's Values would throw.
                    foreach (SnmpQueriedDevice queriedDevice in _queriedDevices.Values.Where(d => d.IsExpired).ToList())
                    {
                        _queriedDevices.Remove(queriedDevice.MacAddress);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed here, so they do not propagate into the
                    // groom pipeline's Do callback.
                    _logger.Log(LogLevel.Error, ex, "Error while removing expired Lldp device: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Collects all info from LLDP and SSDP and calls the supplied function for each discovered device
        /// </summary>
        private async Task QueryAll(Func<SnmpQueriedDevice, CancellationToken, Task> function, CancellationToken cancelToken = default(CancellationToken))
        {
            // Get all discovered Lldp devices
            var lldpDDs = _lldpDiscoveryService.GetDiscoveredDevices();
            var ssdpDDs = _ssdpDiscoveryService.DiscoveredDevices;

            // Normalize list of discovered devices, removing duplicates
            var discoveredDeviceDictByMac = new Dictionary<PhysicalAddress,BaseDiscoveredDevice>();

            // Keying by MAC means a device reported several times, or by both protocols, is
            // queried once per round.
            foreach (LldpDiscoveredDevice discoveredDevice in lldpDDs)
            {
                discoveredDeviceDictByMac[discoveredDevice.MacAddress] = discoveredDevice;
            }

            // SSDP entries are merged after the LLDP ones, so when both report the same MAC the
            // SSDP record replaces the LLDP one.
            foreach (SsdpDiscoveredDevice discoveredDevice in ssdpDDs)
            {
                // SSDP devices without a MAC cannot be keyed, so they are left out of the round.
                if (discoveredDevice.MacAddress != null)
                    discoveredDeviceDictByMac[discoveredDevice.MacAddress] = discoveredDevice;
            }

            // Now add to the _queriedDevices list any discovered device whose operating mode allows SNMP
            foreach (KeyValuePair<PhysicalAddress, BaseDiscoveredDevice> kvPair in discoveredDeviceDictByMac)
            {
                BaseDiscoveredDevice discoveredDevice = kvPair.Value;

                // Devices in None or MACOnly operating mode are never added to the table or
                // queried.
                if (discoveredDevice.OperatingMode == OperatingMode.None || discoveredDevice.OperatingMode == OperatingMode.MACOnly)
                    continue;

                SnmpQueriedDevice queriedDevice;
                // The lock covers only the lookup and insert, not the awaited query, so
                // GetQueriedDevices and grooming are not held up by slow SNMP calls.
                lock (_queriedDevices)
                {
                    // A first sighting creates the entry with the discovered management address.
                    // An existing entry keeps its own address, because nothing here updates it.
                    if (!_queriedDevices.TryGetValue(discoveredDevice.MacAddress, out queriedDevice))
                    {
                        queriedDevice = new SnmpQueriedDevice(discoveredDevice.MacAddress,discoveredDevice.ManagementAddress);
                        _queriedDevices[discoveredDevice.MacAddress] = queriedDevice;
                    }
                    else
                    {
                        // While TooSoonFromLastSnmpFailure returns true, the device is skipped for
                        // this round but keeps its entry. The continue also releases the lock.
                        if (queriedDevice.TooSoonFromLastSnmpFailure())
                            continue;
                    }
                }

                // Don't query if there is no ManagementAddress -- otherwise it will update the LastRefresh time
                if (queriedDevice.ManagementAddress != null)
                    await function(queriedDevice, cancelToken);
            }

        }

        /// <summary>
        /// Walks the returned oids for neighbors
        /// </summary>
        private async Task SnmpQueryForNeighbors(SnmpQueriedDevice snmpQueriedDevice, CancellationToken cancelToken = default(CancellationToken))
        {
            if (_mibReference == null)
                return;

            // UDP port 161 is the standard SNMP agent port. Every request in this method uses
            // SNMPv2c with this endpoint and community.
            var receiver = new IPEndPoint(snmpQueriedDevice.ManagementAddress, 161);
            OctetString community = new OctetString("public");

            // If very first query, then populate LastRemTablesChange
            ObjectIdentifier oid = _mibReference.GetOid("LLDP-MIB::lldpStatsRemTablesLastChangeTime.0");
            var getVariableList = new Variable[] { new Variable(oid) };
            // The blocking Messenger call runs on a thread-pool thread. A timeout yields null
            // silently, while other exceptions are logged and also yield null.
            IList<Variable> result = await Task.Run(() => {
                IList<Variable> retValue = null;
                try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Get(VersionCode.V2, receiver, community, getVariableList, 1000);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying neighbors from snmp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            });

            // No reply, or a reply without exactly one variable, counts as a failure. It ends the
            // neighbor pass for this device without touching its stored neighbors.
            if (result == null || result.Count != 1)
            {
                snmpQueriedDevice.NoteSnmpFailure();
                return;
            }

            // Any single-variable reply counts as success, refreshing the device and resetting its
            // failures before the type is checked.
            snmpQueriedDevice.LastRefresh = DateTime.Now;
            snmpQueriedDevice.ClearSnmpFailures();
            // If the value is not TimeTicks, the change check is skipped. The walks still run but
            // Neighbors is not cleared, so new results overwrite entries by MAC and older ones
            // remain.
            if (result[0].Data.TypeCode == SnmpType.TimeTicks)
            {
                // ToUInt32 gives the raw tick count, which is compared as a plain number with the
                // last value seen.
                uint currentRemTablesChange = ((TimeTicks)result[0].Data).ToUInt32();

                // An equal value means the remote tables have not changed, so only the cached
                // neighbors are refreshed; a stored 12345 and a reply of 12345 skip all five
                // walks. On the first query LastRemTablesChange is null, so the walks run.
                if (snmpQueriedDevice.LastRemTablesChange != null && snmpQueriedDevice.LastRemTablesChange.Value == currentRemTablesChange)
                {
                    // No change in the list of neighbors,  We can just update the last refreshed time
                    // Re-cache the values so that the lastRefresh time is updated.
                    foreach (var kvPair in snmpQueriedDevice.Neighbors)
                    {
                        kvPair.Value.LastRefresh = DateTime.Now;
                        _lldpDiscoveryService.AddOrUpdateCachedDevice(kvPair.Value);
                    }
                    // Exit
                    return;
                }
                else
                {
                    // The new value is stored before the walks run. A later round that reads the
                    // same value takes the early return above with whatever these walks produce.
                    snmpQueriedDevice.LastRemTablesChange = currentRemTablesChange;
                    snmpQueriedDevice.Neighbors.Clear();
                }
            }

            // Dictionary key is a Tuple of form { TimeMark, LocalPortNum, lldpIndex }
            SortedDictionary<Tuple<uint, uint, uint>, LldpDiscoveredDevice> neighbors = new SortedDictionary<Tuple<uint, uint, uint>, LldpDiscoveredDevice>();

            // Reused by all five walks and cleared before each one.
            var walkResult = new List<Variable>();

            //SnmpSupport __(SnmpSupport), lldpRemManAddrIfSubtype(LLDP - MIB::lldpRemManAddrIfSubtype)

            // LldpRemoteManagementAddress - this should be the object's management address which may or may not be the same as it's SourceAddr - can optionally be IPV6 as well as IPV4.
            // Moving to Ipv6 is not currently straight forward in MIB's so the best way to tell what we are dealing with is to walk this (meaning we may get back multiple managementAddresses per client
            // This can come in the form of 1.3.6.1.2.1.4.34.1.7.MxPort.BlockNum.Index.ipTypeCode.ip where ipTypeCode is 1 for ipv4 or 2 for Ipv6.
            // PORT: 1/<port num>/<blocknum>/

            oid = _mibReference.GetOid("LLDP-MIB::lldpRemManAddrIfSubtype");
            // This walk is the only one that creates neighbor entries. Later walks fill in fields
            // only for keys found here, so a neighbor with no management-address row is dropped.
            // The block runs only when the call returned 0 and collected rows; -1 stands for a
            // timeout or exception.
            if (await Task.Run(() => {
                int retValue = -1;
                 try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Walk(VersionCode.V2, receiver, community, oid, walkResult, 3000, Lextm.SharpSnmpLib.Messaging.WalkMode.WithinSubtree);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying lldpRemManAddrIfSubtype from lldp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            }) == 0 && walkResult.Count > 0)
            {
                // Stripping the walked base from each row's OID leaves the row index parsed below.
                uint[] oidBase = oid.ToNumerical();

                foreach (Variable line in walkResult)
                {
                    // The index holds three key parts, then ids[3] as the address type, ids[4] as
                    // the address length, then the address bytes. A nine-part suffix
                    // a.b.c.1.4.w.x.y.z gives key (a,b,c), type 1, length 4 and an IPv4 address
                    // with bytes w, x, y, z.
                    uint[] ids = line.Id.ToNumerical().Skip(oidBase.Length).ToArray();
                    if (ids.Length < 3)
                        continue;
                    Tuple<uint, uint, uint> mxKey = new Tuple<uint, uint, uint>(ids[0], ids[1], ids[2]);

                    // More than seven parts are needed for any address. The branches below still
                    // check the exact total: at least nine parts for IPv4 and twenty-one for IPv6.
                    if (ids.Length > 7) // 1 more digit for address bytes
                    {
                        uint addrLen = ids[4];
                        uint ipVersion = ids[3];

                        if (addrLen == (uint)4 && ipVersion == (uint)1 && ids.Length >= 5 + 4) // uinteger, length, ipv4
                        {
                            // Each OID part carries one address byte, so casting each part to byte
                            // rebuilds the address.
                            IPAddress ipAddr = new IPAddress(ids.Skip(5).Take(4).Select(x => (byte)x).ToArray());
                            if (!neighbors.ContainsKey(mxKey))
                                neighbors[mxKey] = new LldpDiscoveredDevice();
                            neighbors[mxKey].ManagementAddress = ipAddr;
                        }
                        else if (addrLen == (uint)16 && ipVersion == (uint)2 && ids.Length >= 5 + 16) // uinteger, ipv6
                        {
                            IPAddress ipAddr = new IPAddress(ids.Skip(5).Take(16).Select(x => (byte)x).ToArray());
                            if (!neighbors.ContainsKey(mxKey))
                                neighbors[mxKey] = new LldpDiscoveredDevice();
                            // IPv4 and IPv6 rows with the same key fill separate properties of the
                            // same neighbor.
                            neighbors[mxKey].ManagementAddressV6 = ipAddr;

                        }
                    }
                }
            }

            //SnmpSupport __(SnmpSupport), lldpRemSysCapEnabled(LLDP - MIB::lldpRemSysCapEnabled)

            walkResult.Clear();
            oid = _mibReference.GetOid("LLDP-MIB::lldpRemSysCapEnabled");
            if (await Task.Run(() => {
                int retValue = -1;
                try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Walk(VersionCode.V2, receiver, community, oid, walkResult, 3000, Lextm.SharpSnmpLib.Messaging.WalkMode.WithinSubtree);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying lldpRemSysCapEnabled from lldp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            }) == 0 && walkResult.Count > 0)
            {
                uint[] oidBase = oid.ToNumerical();

                foreach (Variable line in walkResult)
                {
                    uint[] ids = line.Id.ToNumerical().Skip(oidBase.Length).ToArray();
                    if (ids.Length < 3)
                        continue;
                    Tuple<uint, uint, uint> mxKey = new Tuple<uint, uint, uint>(ids[0], ids[1], ids[2]);
                    if (neighbors.ContainsKey(mxKey)) // MIBs say should always be true
                    {
                        var neighbor = neighbors[mxKey];
                        // Values that are not octet strings are ignored, and so are empty ones.
                        var val = line.Data as OctetString;
                        if (val == null)
                            continue;

                        var bytes = val.GetRaw();

                        if (bytes.Length == 0)
                            continue;

                        // Values shorter than three bytes are read as a bit field in the first
                        // byte: bit 0x20 sets IsNetworkBridge and bit 0x04 sets IsTelephone.
                        // Longer values are decoded as text and matched on the words Bridge and
                        // Telephone. In both cases the flags are only set, never cleared.
                        if (bytes.Length < 3)
                        {
                            // Try as a binary string
                            byte v = bytes[0];
                            if ((v & 0x20) != 0)
                                neighbor.IsNetworkBridge = true;
                            if ((v & 0x4) != 0)
                                neighbor.IsTelephone = true;
                        }
                        else
                        {
                            string v = val.Encoding.GetString(bytes);
                            if (v.Contains("Bridge"))
                                neighbor.IsNetworkBridge = true;
                            if (v.Contains("Telephone"))
                                neighbor.IsTelephone = true;
                        }
                    }
                }
            }

            //SnmpSupport __(SnmpSupport), lldpRemChassisIdSubtype(LLDP - MIB::lldpRemChassisIdSubtype)

            walkResult.Clear();
            oid = _mibReference.GetOid("LLDP-MIB::lldpRemChassisIdSubtype");
            if (await Task.Run(() => {
                int retValue = -1;
                try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Walk(VersionCode.V2, receiver, community, oid, walkResult, 3000, Lextm.SharpSnmpLib.Messaging.WalkMode.WithinSubtree);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying lldpRemChassisIdSubtype from lldp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            }) == 0 && walkResult.Count > 0)
            {
                uint[] oidBase = oid.ToNumerical();

                foreach (Variable line in walkResult)
                {
                    uint[] ids = line.Id.ToNumerical().Skip(oidBase.Length).ToArray();
                    if (ids.Length < 3)
                        continue;
                    Tuple<uint, uint, uint> mxKey = new Tuple<uint, uint, uint>(ids[0], ids[1], ids[2]);
                    // Stored so the chassis-id walk that follows can tell how to read the id,
                    // which means that walk must stay after this one.
                    var subType = line.Data as Integer32;
                    if (subType != null && neighbors.ContainsKey(mxKey)) // MIBs say should always be true
                    {
                        neighbors[mxKey].ChassisIdSubType = subType.ToInt32();
                    }
                }
            }

            //SnmpSupport __(SnmpSupport), lldpRemChassisId(LLDP - MIB::lldpRemChassisId)

            walkResult.Clear();
            oid = _mibReference.GetOid("LLDP-MIB::lldpRemChassisId");
            if (await Task.Run(() => {
                int retValue = -1;
                try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Walk(VersionCode.V2, receiver, community, oid, walkResult, 3000, Lextm.SharpSnmpLib.Messaging.WalkMode.WithinSubtree);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying lldpRemChassisId from lldp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            }) == 0 && walkResult.Count > 0)
            {
                uint[] oidBase = oid.ToNumerical();

                foreach (Variable line in walkResult)
                {
                    uint[] ids = line.Id.ToNumerical().Skip(oidBase.Length).ToArray();
                    if (ids.Length < 3)
                        continue;
                    Tuple<uint, uint, uint> mxKey = new Tuple<uint, uint, uint>(ids[0], ids[1], ids[2]);
                    if (neighbors.ContainsKey(mxKey)) // MIBs say should always be true
                    {
                        var neighbor = neighbors[mxKey];
                        if (neighbor.ChassisIdSubType != null)
                        {
                            var val = line.Data as OctetString;
                            // Only subtype 4 is converted into a MAC. Rows with any other subtype
                            // leave MacAddress unset, and such neighbors are discarded at the end.
                            if (neighbor.ChassisIdSubType.Value == 4 && val != null) // macAddress
                            {
                                var bytes = val.GetRaw();
                                // Six bytes are taken as a raw MAC. Seventeen bytes are taken as
                                // text of six two-digit hex pairs with five colons (6×2+5),
                                // rewritten with dashes for PhysicalAddress.Parse. Other lengths
                                // are ignored, and text that still fails to parse is skipped.
                                if (bytes.Length == 6)
                                    neighbor.MacAddress = new PhysicalAddress(bytes);
                                else if (bytes.Length == 17)
                                {
                                    string str = val.Encoding.GetString(bytes);
                                    str = str.Replace(':', '-');
                                    try
                                    {
                                        neighbor.MacAddress = PhysicalAddress.Parse(str);
                                    }
                                    catch (FormatException) { }
                                }

                            }
                        }
                    }
                }
            }

            // SystemName
            walkResult.Clear();
            oid = _mibReference.GetOid("LLDP-MIB::lldpRemSysName");
            if (await Task.Run(() => {
                int retValue = -1;
                try
                {
					retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Walk(VersionCode.V2, receiver, community, oid, walkResult, 3000, Lextm.SharpSnmpLib.Messaging.WalkMode.WithinSubtree);
				}
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying lldpRemSysName from lldp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            }) == 0 && walkResult.Count > 0)
            {
                uint[] oidBase = oid.ToNumerical();

                foreach (Variable line in walkResult)
                {
                    uint[] ids = line.Id.ToNumerical().Skip(oidBase.Length).ToArray();
                    if (ids.Length < 3)
                        continue;
                    Tuple<uint, uint, uint> mxKey = new Tuple<uint, uint, uint>(ids[0], ids[1], ids[2]);
                    if (neighbors.ContainsKey(mxKey)) // MIBs say should always be true
                    {
                        var neighbor = neighbors[mxKey];
                        var val = line.Data as OctetString;
                        // ToString renders the octet string as text for the system name.
                        if (val != null)
                            neighbor.SystemName = val.ToString();
                    }
                }
            }

            //
            // Store Results and add to our base neighbors list
            //

            foreach (LldpDiscoveredDevice device in neighbors.Values)
            {
                // Neighbors without a MAC are neither cached nor stored, because Neighbors is
                // keyed by MAC.
                if (device.MacAddress != null)
                {
                    // Neighbors keeps the object returned by AddOrUpdateCachedDevice, keyed by
                    // that object's MAC. These are the same objects the early-return path
                    // re-submits on later rounds.
                    LldpDiscoveredDevice ddcesDevice =  _lldpDiscoveryService.AddOrUpdateCachedDevice(device) as LldpDiscoveredDevice;
                    snmpQueriedDevice.Neighbors[ddcesDevice.MacAddress] = ddcesDevice;
                }
            }

        }

        /// <summary>
        /// Walks the returned oids for device info
        /// </summary>
        private async Task SnmpQueryDeviceInfo(SnmpQueriedDevice snmpQueriedDevice, CancellationToken cancelToken = default(CancellationToken))
        {
            if (_mibReference == null)
                return;

            // Uses the same endpoint and community as the neighbor query, and each Get here waits
            // up to SnmpTimeout.
            var receiver = new IPEndPoint(snmpQueriedDevice.ManagementAddress, 161);
            OctetString community = new OctetString("public");

            // Query for root OID
            var oid = _mibReference.GetOid("SNMPV2-MIB::sysObjectID.0");
            var getVariableList = new Variable[] { new Variable(oid) };
            IList<Variable> result = await Task.Run(() => {
                IList<Variable> retValue = null;
                try
                {
                    retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Get(VersionCode.V2, receiver, community, getVariableList, SnmpTimeout);
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysObjectID from snmp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            });

            // sysObjectID is the success gate. Any other reply notes a failure and ends the method
            // before LastRefresh is updated.
            if (result != null && result.Count == 1 && result[0].Data.TypeCode == SnmpType.ObjectIdentifier)
            {
                snmpQueriedDevice.RootOid = ((ObjectIdentifier)result[0].Data).ToString();
                // Set model if possible
                var model = SnmpModelDefinition.GetSnmpModelDefinition(snmpQueriedDevice.RootOid);
                // Model keeps its previous value when the OID has no known definition.
                if (model != null)
                    snmpQueriedDevice.Model = model.Name;
            }
            else
            {
                snmpQueriedDevice.NoteSnmpFailure();
                return;
            }

            // Success on the first Get is enough to refresh the device and clear its failures,
            // even before location and uptime are read.
            snmpQueriedDevice.LastRefresh = DateTime.Now;
            snmpQueriedDevice.ClearSnmpFailures();

            // Query for location
            oid = _mibReference.GetOid("SNMPV2-MIB::sysLocation.0");
            getVariableList = new Variable[] { new Variable(oid) };
            result = await Task.Run(() => {
                IList<Variable> retValue = null;
                try
                {
                    retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Get(VersionCode.V2, receiver, community, getVariableList, SnmpTimeout);
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysObjectID from snmp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            });

            // A missing or wrongly typed location reply notes a failure, which counts again after
            // the clear above. It also skips the uptime query and leaves Location unchanged.
            if (result!=null && result.Count == 1 && result[0].Data.TypeCode == SnmpType.OctetString)
            {
                var val = (OctetString)result[0].Data;
                snmpQueriedDevice.Location = val.ToString();
            }
            else
            {
                snmpQueriedDevice.NoteSnmpFailure();
                return;
            }

            // Query for uptime
            oid = _mibReference.GetOid("SNMPV2-MIB::sysUpTime.0");
            getVariableList = new Variable[] { new Variable(oid) };
            result = await Task.Run(() => {
                IList<Variable> retValue = null;
                try
                {
                    retValue = Lextm.SharpSnmpLib.Messaging.Messenger.Get(VersionCode.V2, receiver, community, getVariableList, SnmpTimeout);
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) { }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysUpTime from snmp device at {0}: {1}", snmpQueriedDevice.MacAddress, ex.Message);
                }
                return retValue;
            });
            // An uptime failure is noted as well; no return is needed because this is the last
            // step.
            if (result != null && result.Count == 1 && result[0].Data.TypeCode == SnmpType.TimeTicks)
            {
                var val = (TimeTicks)result[0].Data;
                // SNMP TimeTicks count hundredths of a second, so 360000 ticks convert to one
                // hour.
                snmpQueriedDevice.Uptime = val.ToTimeSpan();
            }
            else
            {
                snmpQueriedDevice.NoteSnmpFailure();
            }
        }




    }
}
