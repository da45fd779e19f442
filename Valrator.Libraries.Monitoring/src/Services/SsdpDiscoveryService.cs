/*
 * Discovers UPnP root devices on the local network over SSDP and keeps a cache of them keyed by
 * UUID, together with details read from each device's description document and a MAC address
 * looked up in the Windows ARP table. Once the application state reaches Connected, a device
 * locator starts listening for notifications. A five-minute timer then repeatedly drops expired
 * entries and sends a search. Each DeviceAvailable event filters the device and adds it to the
 * cache or refreshes it there. A background query then fills in the device's name, model, serial,
 * management IP, MAC and custom properties. All cache access goes through the shared
 * ConcurrentDictionary, and compound updates are also made under a lock on it.
 */
using DynamicData.Binding;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch.Discovery;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.Ssdp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Valrator.Libraries.Monitoring.Services
{
    public class SsdpDiscoveryService : FrameworkServiceBase, ISsdpDiscoveryService
    {
        #region SsdpDiscoveryService_Fields

            /// <summary>
            /// Sizes the fixed bPhysAddr array in MIB_IPNETROW, so it must match the native row
            /// layout that GetIpNetTable writes.
            /// </summary>
            private const int MAXLEN_PHYSADDR = 8;
            private const int ERROR_INSUFFICIENT_BUFFER = 122;
            /// <summary>
            /// UPnP root-device notification type; the locator only raises DeviceAvailable for
            /// notifications matching it.
            /// </summary>
            private const string searchFilter = "upnp:rootdevice";

            private readonly IAppStateService _appStateService;
            private readonly IUnitKeyService _unitKeyService;
            private readonly HttpClient _httpClient;
            /// <summary>
            /// Cache keyed by device Uuid; it is written by the DeviceAvailable handler and pruned
            /// by the timer pipeline, which can run on different threads.
            /// </summary>
            private readonly ConcurrentDictionary<string, SsdpDiscoveredDevice> _discoveredDevices;
            /// <summary>
            /// Stays null until the state first reaches Connected, so SendSsdpSearch and the
            /// dispose action must tolerate null.
            /// </summary>
            private SsdpDeviceLocator _deviceLocator;
            /// <summary>
            /// Set and cleared around each timer tick so that a tick arriving while the previous
            /// one is still running is dropped rather than run concurrently.
            /// </summary>
            private bool _isRunning;

            /// <summary>
            /// Element names looked up in the device description's UPnP namespace and stored as
            /// custom properties; QuerySsdpDeviceInfo reads them back by these exact names.
            /// </summary>
            private readonly string[] CustomRazProperties = new string[] { "operatingMode", "version", "r2_id", "r2_machineName", "r2_ip", "physicalLocation" };

            [DllImport("IpHlpApi.dll")]
            [return: MarshalAs(UnmanagedType.U4)]
            private static extern int GetIpNetTable(IntPtr pIpNetTable, [MarshalAs(UnmanagedType.U4)] ref int pdwSize, bool bOrder);

            [DllImport("IpHlpApi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern int FreeMibTable(IntPtr plpNetTable);

            /// <summary>
            /// Managed mirror of one native ARP table row; field order and sizes must match the
            /// native layout, because rows are read by pointer offset in GetMacForIP.
            /// </summary>
            private struct MIB_IPNETROW
            {
                [MarshalAs(UnmanagedType.U4)]
                public int dwIndex;
                [MarshalAs(UnmanagedType.U4)]
                public int dwPhysAddrLen;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXLEN_PHYSADDR)]
                public byte[] bPhysAddr;
                [MarshalAs(UnmanagedType.U4)]
                public int dwAddr;
                [MarshalAs(UnmanagedType.U4)]
                public int dwType;
            }            
        #endregion SsdpDiscoveryService_Fields

        #region SsdpDiscoveryService_Init

            public SsdpDiscoveryService(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService) : base(logger)
            {
                _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
                _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));

                // For a PoeAdapter unit, construction stops here: no HTTP client, cache, locator
                // or subscriptions are created.
                if (_unitKeyService.UnitType == UnitType.PoeAdapter)
                {
                    return;
                }

                _httpClient = CreateHttpClient();

                _discoveredDevices = new ConcurrentDictionary<string, SsdpDiscoveredDevice>();

                var expireInterval = TimeSpan.FromMinutes(5);
                // Replay(1).RefCount() shares one subscription to AppState changes between the
                // starter and stopper pipelines, and replays the latest state to whichever
                // subscribes second.
                var state = _appStateService
                    .WhenValueChanged(ss => ss.AppState)
                    .ObserveOn(Scheduler.Default)
                    .Replay(1)
                    .RefCount();

                // Take(1) means the locator is created and wired only once, on the first state at
                // or above Connected, even if the state later drops and rises again.
                var searchStarter = state
                    .Where(appState => appState >= AppState.Connected)
                    .Take(1)
                    .Select(_ =>
                    {
                        _deviceLocator = new SsdpDeviceLocator();

                        _deviceLocator.NotificationFilter = searchFilter;

                        _deviceLocator.DeviceAvailable += deviceLocator_DeviceAvailable;

                        _deviceLocator.StartListeningForNotifications();

                        return expireInterval;
                    })
                    .Log(_logger, LogLevel.Information, "Searching for SSDP devices and removing expired devices from cache every {interval}.")
                    .Select(interval =>
                    {
                        // Observable.Interval does not tick immediately, so with the 5-minute
                        // interval the first expiry sweep and search happen 5 minutes after
                        // Connected. Until then, only unsolicited notifications populate the
                        // cache. A zero interval would disable the timer entirely.
                        return interval != TimeSpan.Zero
                            ? Observable.Interval(interval)
                            : Observable.Never<long>();
                    })
                    .Switch()
                    .Where(_ => !_isRunning)
                    .Do(_ => _isRunning = true)
                    .Do(_ => RemoveExpiredDevices())
                    .Do(_ => SendSsdpSearch())
                    .Do(_ => _isRunning = false)
                    .Subscribe();

                // When the state first reaches Shutdown, one more search is sent; SendSsdpSearch
                // does nothing if the locator was never created.
                var searchStopper = state
                    .Where(appState => appState >= AppState.Shutdown)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        SendSsdpSearch();
                    });

                // Disposing the service tears down both subscriptions, then unhooks and disposes
                // the locator if one was created.
                RegisterForDispose(new IDisposable[] { searchStarter, searchStopper, Disposable.Create(() =>
                {
                    if (_deviceLocator != null)
                    {
                        _deviceLocator.StopListeningForNotifications();
                        _deviceLocator.DeviceAvailable -= deviceLocator_DeviceAvailable;
                        _deviceLocator.Dispose();
                    }
                }) });
            }
        #endregion SsdpDiscoveryService_Init

        #region SsdpDiscoveryService_Public

            /// <summary>
            /// Each of these members returns a snapshot list, so callers can enumerate it while the
            /// cache keeps changing.
            /// </summary>
            public IList<SsdpDiscoveredDevice> DiscoveredDevices => _discoveredDevices.Values.ToList();

            /// <summary>
            /// Only devices whose OperatingMode was parsed as StandAlone by QuerySsdpDeviceInfo
            /// appear here; devices not yet queried keep whatever mode they started with.
            /// </summary>
            public IList<SsdpDiscoveredDevice> DiscoveredSsiqs => _discoveredDevices.Values.Where(d => d.OperatingMode == OperatingMode.StandAlone).ToList();

            public IList<SsdpDiscoveredDevice> DiscoveredEndpointDefenders => _discoveredDevices.Values.Where(d => d.OperatingMode == OperatingMode.EndpointDefender).ToList();

            public IList<SsdpDiscoveredDevice> GetCachedDevices() => _discoveredDevices.Values.ToList();

            public void SendSsdpSearch() => _deviceLocator?.SendSearch();

            /// <summary>
            /// Fetches the UPnP description XML at descriptionLocation and maps known elements onto
            /// a new SsdpQueriedDevice. Returns null when the request throws or the status is not
            /// 200 OK. XML parse errors are not caught here and propagate to the caller.
            /// </summary>
            public async Task<SsdpQueriedDevice> GetDeviceInfo(HttpClient defaultHttpClient, Uri descriptionLocation, CancellationToken cancelToken)
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await defaultHttpClient.GetAsync(descriptionLocation, cancelToken);
                }
                catch (Exception)
                {
                }
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    SsdpQueriedDevice ssdpDevice = new SsdpQueriedDevice();
                    string result = null;
                    // When the declared charset mentions utf-8, the raw bytes are decoded
                    // explicitly as UTF-8; otherwise HttpContent picks the encoding itself.
                    if (response.Content.Headers.ContentType.CharSet != null && response.Content.Headers.ContentType.CharSet.Contains("utf-8"))
                    {
                        byte[] sequence = await response.Content.ReadAsByteArrayAsync();
                        result = Encoding.UTF8.GetString(sequence, 0, sequence.Length);
                    }
                    else
                    {
                        result = await response.Content.ReadAsStringAsync();
                    }
                    if (result != null)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(result);
                        XmlNamespaceManager nsm = new XmlNamespaceManager(xmlDoc.NameTable);
                        // Every lookup uses the UPnP device-1-0 namespace, so elements in another
                        // namespace or with no namespace are not found and their fields stay
                        // unset.
                        nsm.AddNamespace("ns", "urn:schemas-upnp-org:device-1-0");
                        XmlNode node = xmlDoc.SelectSingleNode("//ns:friendlyName", nsm);
                        if (node != null)
                        {
                            ssdpDevice.FriendlyName = node.InnerText;
                        }
                        node = xmlDoc.SelectSingleNode("//ns:manufacturer", nsm);
                        if (node != null)
                        {
                            ssdpDevice.Manufacturer = node.InnerText;
                        }
                        node = xmlDoc.SelectSingleNode("//ns:modelNumber", nsm);
                        if (node != null)
                        {
                            ssdpDevice.ModelNumber = node.InnerText;
                        }
                        node = xmlDoc.SelectSingleNode("//ns:presentationURL", nsm);
                        // An unparseable presentationURL is ignored, leaving PresentationUrl null,
                        // which in turn leaves ManagementAddress unset downstream.
                        if (node != null && node.InnerText != null)
                        {
                            try
                            {
                                ssdpDevice.PresentationUrl = new Uri(node.InnerText);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        node = xmlDoc.SelectSingleNode("//ns:serialNumber", nsm);
                        if (node != null)
                        {
                            ssdpDevice.SerialNumber = node.InnerText;
                        }
                        node = xmlDoc.SelectSingleNode("//ns:UDN", nsm);
                        if (node != null)
                        {
                            string uuidWithPrefix = node.InnerText;
                            // Only values with the "uuid:" prefix set Uuid, e.g. "uuid:abc-123 "
                            // becomes "abc-123"; a UDN without the prefix leaves Uuid unset.
                            if (uuidWithPrefix.StartsWith("uuid:"))
                            {
                                ssdpDevice.Uuid = uuidWithPrefix.Substring("uuid:".Length).Trim();
                            }
                        }
                        ssdpDevice.CustomProperties = new SsdpDevicePropertiesCollection();
                        string[] array = CustomRazProperties;
                        foreach (string property in array)
                        {
                            node = xmlDoc.SelectSingleNode("//ns:" + property, nsm);
                            if (node != null)
                            {
                                SsdpDeviceProperty prop = new SsdpDeviceProperty
                                {
                                    Name = property,
                                    Value = node.InnerText
                                };
                                ssdpDevice.CustomProperties.Add(prop);
                            }
                        }
                    }
                    return ssdpDevice;
                }
                return null;
            }

            /// <summary>
            /// Fills the given cached device in place from its description document, then resolves
            /// its MAC address. Every exception is logged and swallowed, which matters because the
            /// caller is an async void event handler.
            /// </summary>
            private async Task QuerySsdpDeviceInfo(SsdpDiscoveredDevice ssdpDiscoveredDevice, CancellationToken cancelToken)
            {
                try
                {
                    if (!DiscoveredDeviceFilter(ssdpDiscoveredDevice))
                    {
                        return;
                    }
                    _logger.Log(LogLevel.Debug, "Querying SSDP device info: " + ssdpDiscoveredDevice.Usn);
                    SsdpQueriedDevice queriedDevice = await GetDeviceInfo(_httpClient, ssdpDiscoveredDevice.DescriptionLocation, cancelToken);

                    if (queriedDevice == null)
                    {
                        _logger.Log(LogLevel.Debug, "Unable to query SSDP device: " + ssdpDiscoveredDevice.Usn);
                        return;
                    }

                    ssdpDiscoveredDevice.FriendlyName = queriedDevice.FriendlyName;
                    ssdpDiscoveredDevice.Manufacturer = queriedDevice.Manufacturer;
                    ssdpDiscoveredDevice.Model = queriedDevice.ModelNumber;
                    ssdpDiscoveredDevice.Serial = queriedDevice.SerialNumber;
                    if (queriedDevice.PresentationUrl != null && queriedDevice.PresentationUrl.Host != null && IPAddress.TryParse(queriedDevice.PresentationUrl.Host, out IPAddress ipAddr))
                    {
                        ssdpDiscoveredDevice.ManagementAddress = ipAddr;
                    }

                    if (queriedDevice.CustomProperties != null)
                    {
                        ssdpDiscoveredDevice.RegisteredToId = queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "r2_id")?.Value;
                        ssdpDiscoveredDevice.RegisteredToName = queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "r2_machineName")?.Value;
                        ssdpDiscoveredDevice.RegisteredToIp = queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "r2_ip")?.Value;
                        ssdpDiscoveredDevice.FirmwareVersion = queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "version")?.Value;
                        ssdpDiscoveredDevice.Location = queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "physicalLocation")?.Value;
                        // A missing operatingMode element falls back to the text of
                        // OperatingMode.Unknown before parsing, so the parse always receives a
                        // non-null string.
                        ssdpDiscoveredDevice.OperatingMode = (queriedDevice.CustomProperties.FirstOrDefault(p => p.Name == "operatingMode")?.Value ?? $"{OperatingMode.Unknown}").ParseEnum<OperatingMode>();
                    }

                    if (ssdpDiscoveredDevice.ManagementAddress != null)
                    {
                        // The MAC comes from the local ARP table, so it is found only if this
                        // machine has recently exchanged traffic with that IP on the local link.
                        ssdpDiscoveredDevice.MacAddress = GetMacForIP(ssdpDiscoveredDevice.ManagementAddress);
                    }

                    _logger.Log(LogLevel.Debug, $"SSDP query found {ssdpDiscoveredDevice.Model} ({ssdpDiscoveredDevice.Serial}) -- {ssdpDiscoveredDevice.ManagementAddress} -- {ssdpDiscoveredDevice.MacAddress}");
                }
                catch (HttpRequestException ex)
                {
                    _logger.Log(LogLevel.Error, ex, $"SSDP error while trying to connect to device at: {ssdpDiscoveredDevice.DescriptionLocation} ({ssdpDiscoveredDevice.Usn}) -- {ex.InnerException?.Message}");
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, $"SSDP error while trying to access {ssdpDiscoveredDevice.Usn} at {ssdpDiscoveredDevice.DescriptionLocation}: {ex.Message}");
                }
            }
        #endregion SsdpDiscoveryService_Public

        #region SsdpDiscoveryService_Private

            /// <summary>
            /// Accepts a device only if it has a description location whose host does not contain
            /// "169.254.", which excludes IPv4 link-local addresses.
            /// </summary>
            private bool DiscoveredDeviceFilter(SsdpDiscoveredDevice device)
            {
                if (device == null)
                {
                    return false;
                }

                if (device.DescriptionLocation == null)
                {
                    return false;
                }

                if (device.DescriptionLocation.Host.Contains("169.254."))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Stores the device under its Uuid, replacing any existing entry but keeping that
            /// entry's DiscoveredAt. It is called from inside the handler's lock on the same
            /// object; Monitor locks are re-entrant, so the nested lock does not block.
            /// </summary>
            private void AddOrUpdateCachedDevice(SsdpDiscoveredDevice device)
            {
                if (device == null)
                {
                    return;
                }

                SsdpDiscoveredDevice existingDevice = null;
                lock (_discoveredDevices)
                {
                    if (_discoveredDevices.TryGetValue(device.Uuid, out existingDevice))
                    {
                        device.DiscoveredAt = existingDevice.DiscoveredAt;
                    }
                    _discoveredDevices[device.Uuid] = device;
                    _logger.Log(LogLevel.Debug, $"Cache size: {_discoveredDevices.Count}");
                }
            }

            private void RemoveExpiredDevices()
            {
                try
                {
                    // The expired entries are copied to a list first, so removal does not happen
                    // while enumerating the dictionary's values.
                    foreach (SsdpDiscoveredDevice expiredDevice in (from d in _discoveredDevices.Values
                                                                    where d.IsExpired
                                                                    select d).ToList())
                    {
                        // The log is written only when this call actually removed the entry, so a
                        // concurrent removal is not reported twice.
                        if (_discoveredDevices.TryRemove(expiredDevice.Uuid))
                        {
                            _logger.Log(LogLevel.Warning, $"Removed expired SSDP device {expiredDevice.ManagementAddress} -- {expiredDevice.MacAddress} -- Last Refresh: {expiredDevice.LastRefresh}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, "Error while removing expired SSDP device: " + ex.Message);
                }
            }

            /// <summary>
            /// A zero or default timeout becomes 5 seconds and a negative one throws; the handler
            /// is disposed if building the client fails, so it never leaks.
            /// </summary>
            private static HttpClient CreateHttpClient(TimeSpan timeout = default(TimeSpan))
            {
                if (timeout < TimeSpan.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout cannot be less than zero.");
                }
                if (timeout == TimeSpan.Zero)
                {
                    timeout = TimeSpan.FromSeconds(5.0);
                }
                HttpClientHandler clientHandler = new HttpClientHandler();
                try
                {
                    if (clientHandler.SupportsAutomaticDecompression)
                    {
                        clientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    }
                    return new HttpClient(clientHandler)
                    {
                        Timeout = timeout
                    };
                }
                catch
                {
                    clientHandler.Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Uses the usual two-call pattern: the first call with a null buffer is expected to
            /// fail with 122 (the value of ERROR_INSUFFICIENT_BUFFER) and report the needed size;
            /// the second call fills a buffer of that size. Returns null when no ARP row matches
            /// the IP.
            /// </summary>
            private static PhysicalAddress GetMacForIP(IPAddress ip)
            {
                int iSize = 0;
                int error = GetIpNetTable(IntPtr.Zero, ref iSize, false);
                if (error != 122)
                {
                    throw new Win32Exception(error);
                }
                IntPtr returnedTable = IntPtr.Zero;
                try
                {
                    returnedTable = Marshal.AllocCoTaskMem(iSize);
                    error = GetIpNetTable(returnedTable, ref iSize, false);
                    if (error != 0)
                    {
                        throw new Win32Exception(error);
                    }
                    // The native table begins with a 32-bit row count, and the rows follow
                    // immediately after it, each MIB_IPNETROW-sized.
                    int entries = Marshal.ReadInt32(returnedTable);
                    IntPtr rows = new IntPtr(returnedTable.ToInt64() + Marshal.SizeOf(typeof(int)));
                    MIB_IPNETROW[] arrIPNetRow = new MIB_IPNETROW[entries];
                    for (int i = 0; i < entries; i++)
                    {
                        arrIPNetRow[i] = (MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(rows.ToInt64() + i * Marshal.SizeOf(typeof(MIB_IPNETROW))), typeof(MIB_IPNETROW));
                    }
                    for (int j = 0; j < entries; j++)
                    {
                        MIB_IPNETROW row = arrIPNetRow[j];
                        // BitConverter.GetBytes returns the stored 32-bit address's bytes in
                        // memory order, which gives the byte array IPAddress expects, so the
                        // comparison with ip works byte for byte.
                        IPAddress ipAddress = new IPAddress(BitConverter.GetBytes(row.dwAddr));
                        if (ip.Equals(ipAddress))
                        {
                            // Only the first 6 of the 8 physical-address bytes are used, which is
                            // the length of an Ethernet MAC.
                            return new PhysicalAddress(row.bPhysAddr.Take(6).ToArray());
                        }
                    }
                }
                finally
                {
                    // Runs even when a Win32Exception is thrown; freeing IntPtr.Zero, when
                    // allocation never happened, does nothing.
                    Marshal.FreeCoTaskMem(returnedTable);
                }
                return null;
            }
        #endregion SsdpDiscoveryService_Private

        #region SsdpDiscoveryService_Eventhandlers

            /// <summary>
            /// Runs for each matching notification or search response. The check-and-update is done
            /// under the cache lock so two quick events for the same Uuid cannot both insert or
            /// both refresh. The description query then runs outside the lock.
            /// </summary>
            private async void deviceLocator_DeviceAvailable(object sender, DeviceAvailableEventArgs e)
            {
                SsdpDiscoveredDevice foundDevice = e.DiscoveredDevice;
                if (!DiscoveredDeviceFilter(foundDevice))
                {
                    return;
                }
                lock (_discoveredDevices)
                {
                    SsdpDiscoveredDevice existingDevice = null;
                    if (_discoveredDevices.TryGetValue(foundDevice.Uuid, out existingDevice))
                    {
                        // Repeat events for a known Uuid within 2 seconds of its last refresh are
                        // ignored. For example, with LastRefresh at 10:00:00.0, an event at
                        // 10:00:01.5 returns here, while one at 10:00:02.5 refreshes the entry and
                        // continues to the query.
                        if (existingDevice.LastRefresh + TimeSpan.FromSeconds(2) > DateTime.UtcNow)
                        {
                            return;
                        }
                        existingDevice.LastRefresh = DateTime.UtcNow;
                    }
                    else
                    {
                        // New devices are cached before their description is queried, so they
                        // appear in DiscoveredDevices with only the SSDP header fields until the
                        // query completes.
                        AddOrUpdateCachedDevice(foundDevice);
                    }
                }
                _logger.Log(LogLevel.Debug, $"[{foundDevice.DiscoveredAt}] -- Cache: {foundDevice.CacheLifetime} -- NT: {foundDevice.NotificationType} -- USN: {foundDevice.Usn} -- {foundDevice.DescriptionLocation}");
                if (foundDevice.DescriptionLocation == null)
                {
                    return;
                }
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;
                // The query runs on foundDevice, the object carried by this event.
                Task querySsdpDeviceInfoTask = QuerySsdpDeviceInfo(foundDevice, token);
                // If the query has not finished within 30000 ms (30 s), the token is cancelled so
                // its pending HTTP request stops; the HttpClient's own 5-second timeout normally
                // ends the request sooner.
                if (await Task.WhenAny(querySsdpDeviceInfoTask, Task.Delay(30000)) != querySsdpDeviceInfoTask)
                {
                    tokenSource.Cancel();
                }
            }
        #endregion SsdpDiscoveryService_Eventhandlers
    }


}
