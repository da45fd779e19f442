/*
 * Keeps a list of SNMP-managed devices registered with the unit, persists it through the settings
 * service, and turns it into polled SnmpDevice records. Registration fills a missing MAC from the
 * Windows ARP table or a missing IP from discovery. It then encrypts the three credentials with
 * machine-scope DPAPI, using entropy built from the MAC and the registration time, probes the
 * device over SNMP and appends it to the list. Each pipeline step refreshes stored IP addresses
 * from LLDP and SSDP discovery, hands a Clone of the list to the pipeline data and clears
 * ReloadRequested, which register and unregister set. GetSnmpDevicesAsync rebuilds the same
 * entropy from each stored entry to decrypt its credentials, queries the device, and falls back to
 * the previous unit's record or a placeholder marked Attention when anything fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Snmp;
using Valrator.Libraries.Snmp.SnmpModelAccess;
using Valrator.Libraries.Switch.Discovery;
using Valrator.Libraries.Switch.Lldp;
using Valrator.Libraries.Switch.Ssdp;
using Valrator.Libraries.WebApi.MonitorApi;
using Vanara.PInvoke;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// One list is shared by all operations: the pipeline step edits entries' IPAddress in place,
    /// while register, unregister and SetRegisteredSnmpDevices replace the whole list and save it.
    /// </summary>
    public class SnmpDeviceService : UnitPipelineServiceModelBase, ISnmpDeviceService
    {
        private readonly IUnitKeyService _unitKeyService;
        private readonly ILldpDiscoveryService _lldpDiscoveryService;
        private readonly ISsdpDiscoveryService _sdpDiscoveryService;
        private readonly ISnmpQueryService _snmpQueryService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Resolves symbolic MIB names such as SNMPV2-MIB::sysName.0 into ObjectIdentifier values
        /// for the GET requests.
        /// </summary>
        private readonly IOidReferenceService _mibReference;
        /// <summary>
        /// Maps each bridge MAC table entry's FdbAddress to a vendor string while polling.
        /// </summary>
        private readonly IOuiLookupService _ouiLookupService;

        /// <summary>
        /// Falls back to an empty list when the load fails or returns nothing. Entries hold
        /// DPAPI-protected credentials in Base64, which can be decrypted only with entropy rebuilt
        /// from that entry's own MacAddress and RegisteredTimestamp.
        /// </summary>
        private IList<RegisteredSnmpDevice> _registeredSnmpDevices;

        /// <summary>
        /// Set true after a registration, or after an unregistration that removed at least one
        /// entry, and reset to false at the start of each pipeline step.
        /// </summary>
        private bool _reloadRequested;

        /// <summary>
        /// Timeout given to every SnmpGetRequest during registration and verification; the polling
        /// path through GetModelInfo does not receive it.
        /// </summary>
        public const int SnmpTimeout = 3000;

        /// <summary>
        /// Every dependency is required; a null one throws ArgumentNullException before the saved
        /// device list is loaded.
        /// </summary>
        public SnmpDeviceService(Logger logger,
            IUnitKeyService unitKeyService,
            ISettingsService settingsService,
            ILldpDiscoveryService lldpDiscoveryService,
            ISsdpDiscoveryService sdpDiscoveryService,
            ISnmpQueryService snmpQueryService,
            IOidReferenceService oidReferenceService,
            IOuiLookupService ouiLookupService)
        : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _lldpDiscoveryService = lldpDiscoveryService ?? throw new ArgumentNullException(nameof(lldpDiscoveryService));
            _mibReference = oidReferenceService ?? throw new ArgumentNullException(nameof(oidReferenceService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sdpDiscoveryService = sdpDiscoveryService ?? throw new ArgumentNullException(nameof(sdpDiscoveryService));
            _snmpQueryService = snmpQueryService ?? throw new ArgumentNullException(nameof(snmpQueryService));
            _ouiLookupService = ouiLookupService ?? throw new ArgumentNullException(nameof(ouiLookupService));

            // The loader returns null when the file is missing, saved as null, or unreadable, so
            // the service then starts with an empty list instead.
            _registeredSnmpDevices = LoadRegisteredSnmpDevicesFromFile() ?? new List<RegisteredSnmpDevice>();
            
        }

        /// <summary>
        /// Returns the live list itself rather than a snapshot; GetSnmpDevicesAsync takes a Clone
        /// before iterating.
        /// </summary>
        public IList<RegisteredSnmpDevice> RegisteredSnmpDevices
        {
            get
            {
                return _registeredSnmpDevices;
            }
            private set
            {
                SetProperty(ref _registeredSnmpDevices, value, nameof(RegisteredSnmpDevices));
            }
        }
        public bool ReloadRequested
        {
            get
            {
                return _reloadRequested;
            }
            private set
            {
                SetProperty(ref _reloadRequested, value, nameof(ReloadRequested));
            }
        }

        /// <summary>
        /// Runs inside the base pipeline helper. For each registered device it looks up the same
        /// MAC among LLDP devices and then SSDP cached devices, and adopts the discovered
        /// management address when it differs from the stored one.
        /// </summary>
        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Info, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");
            // Cleared at the start of every step; register and unregister set it again when they
            // change the list.
            ReloadRequested = false;

            return await RunPipelineStepAsync((upd, ct) =>
            {
                try
                {
                    foreach (RegisteredSnmpDevice ed in _registeredSnmpDevices)
                    {
                        // Cancellation is checked per device, and the exception it throws lands in
                        // the catch below, which still publishes the list.
                        ct.ThrowIfCancellationRequested();

                        // Matching is ordinal string equality between the stored MacAddress and
                        // the discovered MAC's ToString text, so a MAC stored in another text
                        // format is not matched here.
                        var led = _lldpDiscoveryService.GetDiscoveredDevices().FirstOrDefault(d => (d as LldpDiscoveredDevice).MacAddress.ToString().Equals(ed.MacAddress));
                        if (led != null)
                        {
                            // The file is saved on each changed address. A device found by both
                            // LLDP and SSDP with different addresses is therefore saved twice and
                            // ends with the SSDP address.
                            if (ed.IPAddress != $"{led.ManagementAddress}")
                            {
                                _logger.Log(LogLevel.Info, $"Updated SnmpDevice {ed.Model} ({ed.MacAddress}) IP address: {ed.IPAddress} -> {led.ManagementAddress}");
                                ed.IPAddress = $"{led.ManagementAddress}";
                                SaveRegisteredSnmpDevicesFile(_registeredSnmpDevices);
                            }
                        }

                        // SSDP cache entries may carry no MAC, so those are skipped before the
                        // comparison.
                        var sed = _sdpDiscoveryService.GetCachedDevices().FirstOrDefault(d => d.MacAddress != null && d.MacAddress.ToString().Equals(ed.MacAddress));
                        if (sed != null)
                        {
                            if (ed.IPAddress != $"{sed.ManagementAddress}")
                            {
                                _logger.Log(LogLevel.Info, $"Updated SnmpDevice {ed.Model} ({ed.MacAddress}) IP address: {ed.IPAddress} -> {sed.ManagementAddress}");
                                ed.IPAddress = $"{sed.ManagementAddress}";
                                SaveRegisteredSnmpDevicesFile(_registeredSnmpDevices);
                            }
                        }


                    }

                    _logger.Log(LogLevel.Info, $"Setting unit snmp registered devices with count {_registeredSnmpDevices.Count}");
                    upd.RegisteredSnmpDevices = _registeredSnmpDevices.Clone();
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, e, $"Error updating registered snmp devices: {e.Message}");
                    // Both the normal and the error path hand the pipeline a Clone of the list, so
                    // a failure partway through still publishes the devices with whatever
                    // addresses were updated before it.
                    upd.RegisteredSnmpDevices = _registeredSnmpDevices.Clone();
                }

                return Task.FromResult(upd);
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Saves the given list first, then stores per-element clones. A null list leaves the
        /// property null, and both a null and an empty list are saved as null.
        /// </summary>
        public void SetRegisteredSnmpDevices(IList<RegisteredSnmpDevice> registeredSnmpDevices)
        {
            _logger.Log(Valrator.Libraries.CoreFramework.LogLevel.Debug, $"{nameof(SetRegisteredSnmpDevices)}: {registeredSnmpDevices}");
            SaveRegisteredSnmpDevicesFile(registeredSnmpDevices);
            RegisteredSnmpDevices = registeredSnmpDevices?.Select(r => r?.Clone()).ToList();
        }
        /// <summary>
        /// Checks that at least one of MAC or IP is given, then does the blocking ARP, DPAPI and
        /// SNMP work on a pool thread; the token stops the work only if it is cancelled before that
        /// task starts.
        /// </summary>
        public async Task RegisterSnmpDeviceAsync(SnmpRegisterDeviceDto registerDto, CancellationToken cancelToken = default)
        {
            if (registerDto == null)
            {
                throw new ArgumentNullException(nameof(registerDto));
            }
            if (registerDto.MacAddress.IsNullOrEmpty() && registerDto.IPAddress.IsNullOrEmpty())
            {
                throw new ArgumentException("Either MAC address or IP address must be provided.");
            }

            await Task.Run(() =>
            {
                if (registerDto.MacAddress.IsNullOrEmpty())
                {
                    // Two-call pattern: a first call with no buffer must fail with
                    // ERROR_INSUFFICIENT_BUFFER and report the size needed in dwOutBufLen; any
                    // other result aborts the registration.
                    uint dwOutBufLen = 0;
                    var res = IpHlpApi.GetIpNetTable(IntPtr.Zero, ref dwOutBufLen, false);
                    if (res != Vanara.PInvoke.Win32Error.ERROR_INSUFFICIENT_BUFFER)
                    {
                        _logger.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)res);
                        throw new InvalidOperationException("Unable to read the ARP table for SNMP device.");
                    }

                    IntPtr pIpNetTable = IntPtr.Zero;
                    try
                    {
                        // Allocated to the size reported by the first call, which the second call
                        // fills.
                        pIpNetTable = Marshal.AllocCoTaskMem((int)dwOutBufLen);

                        res = IpHlpApi.GetIpNetTable(pIpNetTable, ref dwOutBufLen, false);
                        if (res != Vanara.PInvoke.Win32Error.ERROR_SUCCESS)
                        {
                            _logger.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)res);
                            throw new InvalidOperationException("Unable to read the ARP table for SNMP device.");
                        }

                        // MIB_IPNETTABLE layout: a 32-bit entry count followed directly by the
                        // MIB_IPNETROW array, so rows start one int past the buffer start and step
                        // by the marshalled row size.
                        int entryCount = Marshal.ReadInt32(pIpNetTable);
                        IntPtr rowPtr = new(pIpNetTable.ToInt64() + Marshal.SizeOf(typeof(int)));
                        for (int i = 0; i < entryCount; i++)
                        {
                            IpHlpApi.MIB_IPNETROW ent = (IpHlpApi.MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(rowPtr.ToInt64() + (i * Marshal.SizeOf(typeof(IpHlpApi.MIB_IPNETROW)))), typeof(IpHlpApi.MIB_IPNETROW));
                            var ip = new IPAddress(ent.dwAddr);
                            // The first ARP row whose address text equals the given IP wins. Its
                            // MAC becomes PhysicalAddress text built from the first six bytes,
                            // twelve hex digits without separators such as 001122AABBCC.
                            if (ip.ToString().Equals(registerDto.IPAddress))
                            {
                                registerDto.MacAddress = new PhysicalAddress(ent.bPhysAddr.Take(6).ToArray()).ToString();
                                break;
                            }
                        }
                    }
                    finally
                    {
                        // Freed in finally, so the buffer is released whether the second call or
                        // the row parsing throws.
                        Marshal.FreeCoTaskMem(pIpNetTable);
                    }
                }
                // Still empty here only when the ARP table had no row for the given IP.
                if (registerDto.MacAddress.IsNullOrEmpty())
                {
                    throw new ArgumentException("Unable to determine MAC address from ARP table for SNMP device.");
                }
                // Without an IP, the device's management address comes from LLDP discovery, then
                // from SSDP, as the poll keeps it.
                if (registerDto.IPAddress.IsNullOrEmpty())
                {
                    var mac = IPUtility.StringToMac(registerDto.MacAddress);
                    var discovered = (BaseDiscoveredDevice)_lldpDiscoveryService.GetDiscoveredDevices().FirstOrDefault(d => mac.Equals(d.MacAddress))
                        ?? _sdpDiscoveryService.GetCachedDevices().FirstOrDefault(d => mac.Equals(d.MacAddress));
                    registerDto.IPAddress = discovered?.ManagementAddress?.ToString()
                        ?? throw new ArgumentException("Unable to determine IP address from discovery for SNMP device.");
                }

                // This UTC time is stored as RegisteredTimestamp below, and polling rebuilds the
                // entropy from it. If the stored value's Day or low 32 tick bits differ on reload,
                // the credentials can no longer be decrypted and the device falls into the polling
                // fallback.
                DateTime dtNow = DateTime.UtcNow;
                // Keeps only the low 32 bits of the tick count. The cast to int turns values of
                // 0x80000000 and above negative without losing bits, and BitConverter writes them
                // in machine byte order, so a tick count ending in 0x00000005 yields bytes 05 00
                // 00 00 on a little-endian machine.
                int iTotalMinutes = (int)(dtNow.Ticks & 4294967295L);

                // The entropy layout is MAC text bytes from index 0, then the tick bits in bytes
                // 12 to 15, then every byte XORed with Day+7. Only the first 16 characters of a
                // longer MAC are copied. For example, "001122334455" fills bytes 0 to 11, and on
                // day 3 every byte is XORed with 10.
                byte[] entropy = new byte[16];
                Array.Copy(Encoding.UTF8.GetBytes(registerDto.MacAddress), entropy, Math.Min(registerDto.MacAddress.Length, entropy.Length));
                Array.Copy(BitConverter.GetBytes(iTotalMinutes), 0, entropy, 12, 4);
                for (int i = 0; i < entropy.Length; i++)
                {
                    entropy[i] = (byte)(entropy[i] ^ ((dtNow.Day + 7) * 1));
                }

                // LocalMachine scope lets any process on this machine unprotect the data given the
                // same entropy. Encoding.GetBytes throws on a null string, so all three
                // credentials must be present.
                byte[] securedCredential1 = ProtectedData.Protect(Encoding.ASCII.GetBytes(registerDto.Credential1), entropy, DataProtectionScope.LocalMachine);
                byte[] securedCredential2 = ProtectedData.Protect(Encoding.ASCII.GetBytes(registerDto.Credential2), entropy, DataProtectionScope.LocalMachine);
                byte[] securedCredential3 = ProtectedData.Protect(Encoding.ASCII.GetBytes(registerDto.Credential3), entropy, DataProtectionScope.LocalMachine);


                // RootOid, Model, Manufacturer, Name and Location are filled by the probes below;
                // when a probe fails, those fields keep their defaults.
                RegisteredSnmpDevice regEd = new RegisteredSnmpDevice
                {
                    MacAddress = registerDto.MacAddress,
                    IPAddress = registerDto.IPAddress,
                    RegisteredTimestamp = dtNow,
                    SnmpVersion = registerDto.SnmpVersion,
                    Credential1 = Convert.ToBase64String(securedCredential1),
                    Credential2 = Convert.ToBase64String(securedCredential2),
                    Credential3 = Convert.ToBase64String(securedCredential3),
                    HashMethod = registerDto.HashMethod,
                    PrivacyMethod = registerDto.PrivacyMethod
                };


                // A malformed IP text throws here, before any SNMP traffic, and aborts the
                // registration with nothing saved.
                IPAddress address = IPAddress.Parse(registerDto.IPAddress);
                IPAddress source = IPUtility.GetLocalIPAddress(address);
                // SNMP agents answer GET requests on UDP port 161.
                IPEndPoint receiver = new IPEndPoint(address, 161);


                ObjectIdentifier objectIdentifier = _mibReference.GetOid("SNMPV2-MIB::sysObjectID.0");
                Variable[] variables = new[] { new Variable(objectIdentifier) };
                IList<Variable> result = null;
                try
                {
                    // The probes use the plain DTO credentials, not the protected copies. A
                    // sysObjectID failure is only logged, so such a device is still registered,
                    // but without a RootOid or model.
                    result = SnmpModelAccess.SnmpGetRequest(registerDto.SnmpVersion, receiver, registerDto.Credential1, registerDto.Credential2, registerDto.Credential3, registerDto.HashMethod, registerDto.PrivacyMethod,
                        variables, SnmpTimeout);
                    if ((result != null) && (result.Count == 1) && (result[0].Data.TypeCode == Lextm.SharpSnmpLib.SnmpType.ObjectIdentifier))
                    {
                        var rootOid = (ObjectIdentifier)result[0].Data;
                        regEd.RootOid = rootOid.ToString();

                        // The root OID selects a known model definition; an unknown OID still
                        // registers the device, with placeholder model and manufacturer text.
                        SnmpModelDefinition modelDef = SnmpModelDefinition.GetSnmpModelDefinition(regEd.RootOid.ToString());
                        if (modelDef != null)
                        {
                            regEd.Model = modelDef.Name;
                            regEd.Manufacturer = modelDef.Manufacturer;
                        }
                        else
                        {
                            regEd.Model = "unknown";
                            regEd.Manufacturer = "unkown";
                        }
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    _logger.Log(LogLevel.Error, "Timeout querying sysObjectID from snmp device at {0}", registerDto.MacAddress);
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysObjectID from snmp device at {0}: {1}", registerDto.MacAddress, e.Message);
                }

                // get the sysName
                objectIdentifier = _mibReference.GetOid("SNMPV2-MIB::sysName.0");
                variables = new[] { new Variable(objectIdentifier) };
                try
                {
                    // As with sysObjectID, a sysName failure is logged and the device is
                    // registered with no Name.
                    result = SnmpModelAccess.SnmpGetRequest(registerDto.SnmpVersion, receiver, registerDto.Credential1, registerDto.Credential2, registerDto.Credential3, registerDto.HashMethod, registerDto.PrivacyMethod,
                        variables, SnmpTimeout);
                    if ((result != null) && (result.Count == 1) && (result[0].Data.TypeCode == Lextm.SharpSnmpLib.SnmpType.OctetString))
                    {
                        OctetString nameOctet = (OctetString)result[0].Data;
                        regEd.Name = nameOctet.ToString();
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    _logger.Log(LogLevel.Error, "Timeout querying sysObjectID from snmp device at {0}", registerDto.MacAddress);
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysObjectID from snmp device at {0}: {1}", registerDto.MacAddress, e.Message);
                }

                // get the sysLocation
                objectIdentifier = _mibReference.GetOid("SNMPV2-MIB::sysLocation.0");
                variables = new[] { new Variable(objectIdentifier) };
                try
                {
                    // Unlike the two probes above, a sysLocation timeout or error is rethrown,
                    // which ends the registration before the list is changed or saved.
                    result = SnmpModelAccess.SnmpGetRequest(registerDto.SnmpVersion, receiver, registerDto.Credential1, registerDto.Credential2, registerDto.Credential3, registerDto.HashMethod, registerDto.PrivacyMethod,
                        variables, SnmpTimeout);
                    if ((result != null) && (result.Count == 1) && (result[0].Data.TypeCode == Lextm.SharpSnmpLib.SnmpType.OctetString))
                    {
                        OctetString locationOctet = (OctetString)result[0].Data;
                        regEd.Location = locationOctet.ToString();
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    _logger.Log(LogLevel.Warning, "Timeout querying sysLocation from snmp device at {0}", registerDto.MacAddress);
                    throw;
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysLocation from snmp device at {0}: {1}", registerDto.MacAddress, e.Message);
                    throw;
                }


                // Adds the entry to a Clone without checking for an existing entry with the same
                // MAC, so registering twice keeps two entries.
                IList<RegisteredSnmpDevice> updatedRegisteredSnmpDevices = _registeredSnmpDevices.Clone();
                updatedRegisteredSnmpDevices.Add(regEd);

                // Saves the file and replaces the live list in one call, then raises the reload
                // flag.
                SetRegisteredSnmpDevices(updatedRegisteredSnmpDevices);
                ReloadRequested = true;

                _logger.Log(LogLevel.Info, $"Registered Snmp Device with Valrator Monitor: {regEd.Model}  - {address} - {regEd.MacAddress}");
            }, cancelToken);
        }
        /// <summary>
        /// Removal compares the stored MacAddress by exact string, and the IP in the DTO is used
        /// only in the log line. The file is saved and the reload flagged only when at least one
        /// entry is removed, while the log line is written either way.
        /// </summary>
        public async Task UnregisterSnmpDeviceAsync(SnmpRegisterDeviceDto registerDto, CancellationToken cancelToken = default)
        {
            if (registerDto == null)
            {
                throw new ArgumentNullException(nameof(registerDto));
            }
            if (registerDto.MacAddress.IsNullOrEmpty() && registerDto.IPAddress.IsNullOrEmpty())
            {
                throw new ArgumentException("Either MAC address or IP address must be provided.");
            }

            await Task.Run(() =>
            {
                IList<RegisteredSnmpDevice> updatedRegisteredSnmpDevices = _registeredSnmpDevices.Clone();

                // Every entry with that MAC is removed, so duplicates left by repeated
                // registration go together.
                int iRemoved = updatedRegisteredSnmpDevices.RemoveAll(ed => ed.MacAddress == registerDto.MacAddress);
                if (iRemoved > 0)
                {
                    SetRegisteredSnmpDevices(updatedRegisteredSnmpDevices);
                    ReloadRequested = true;
                }

                _logger.Log(LogLevel.Info, "Unregistered the Snmp Device with Valrator Monitor: " + registerDto.IPAddress + " - " + registerDto.MacAddress);

            }, cancelToken);
        }
        /// <summary>
        /// Sends one sysObjectID GET with the given plain credentials and throws unless exactly one
        /// ObjectIdentifier value comes back; nothing is stored or changed.
        /// </summary>
        public async Task VerifySnmpCredentialsAsync(SnmpVerifyCredentialsDto verifyCredentialsDto, CancellationToken cancelToken = default)
        {
            if (verifyCredentialsDto == null)
            {
                throw new ArgumentNullException(nameof(verifyCredentialsDto));
            }
            if (verifyCredentialsDto.MacAddress.IsNullOrEmpty() && verifyCredentialsDto.IPAddress.IsNullOrEmpty())
            {
                throw new ArgumentException("Either MAC address or IP address must be provided.");
            }

            await Task.Run(() =>
            {
                // The target address comes only from IPAddress; the MAC appears only in log text.
                IPAddress address = IPAddress.Parse(verifyCredentialsDto.IPAddress);
                IPAddress source = IPUtility.GetLocalIPAddress(address);
                IPEndPoint receiver = new IPEndPoint(address, 161);


                ObjectIdentifier objectIdentifier = _mibReference.GetOid("SNMPV2-MIB::sysObjectID.0");
                Variable[] variables = new[] { new Variable(objectIdentifier) };
                IList<Variable> result = null;
                try
                {
                    result = SnmpModelAccess.SnmpGetRequest(verifyCredentialsDto.SnmpVersion, receiver, verifyCredentialsDto.Credential1, verifyCredentialsDto.Credential2, verifyCredentialsDto.Credential3,
                        verifyCredentialsDto.HashMethod, verifyCredentialsDto.PrivacyMethod,
                        variables, SnmpTimeout);
                    if ((result != null) && (result.Count == 1) && (result[0].Data.TypeCode == Lextm.SharpSnmpLib.SnmpType.ObjectIdentifier))
                    {
                        var rootOid = (ObjectIdentifier)result[0].Data;
                        _logger.Log(LogLevel.Info, "Successful credential verify to snmp device {0} with sysObjectID {1}", verifyCredentialsDto.MacAddress, rootOid.ToString());
                    }
                    else
                    {
                        _logger.Log(LogLevel.Error, "Invalid snmp response from snmp device at {0}", verifyCredentialsDto.MacAddress);
                        // This exception is caught by the general handler below, logged a second
                        // time and rethrown to the caller.
                        throw new Exception("Snmp Invalid Response");
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    _logger.Log(LogLevel.Error, "Timeout querying sysObjectID from snmp device at {0}", verifyCredentialsDto.MacAddress);
                    throw;
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, "Exception querying sysObjectID from snmp device at {0}: {1}", verifyCredentialsDto.MacAddress, e.Message);
                    throw;
                }

                _logger.Log(LogLevel.Info, $"Registered Snmp Device with Valrator Monitor: {address} - {verifyCredentialsDto.MacAddress}");

            }, cancelToken);
        }

        /// <summary>
        /// Runs every SNMP query synchronously on the caller's thread and returns an already
        /// completed task. An EndpointDefender unit gets an empty list without any traffic.
        /// </summary>
        public Task<IList<SnmpDevice>> GetSnmpDevicesAsync(Unit oldUnit, string serialNumber, CancellationToken cancellationToken = default)
        {
            IList<SnmpDevice> snmpDevices = new List<SnmpDevice>();
            if (_unitKeyService.UnitType == UnitType.EndpointDefender)
                return Task.FromResult(snmpDevices);

            // Iterates a Clone, so a register or unregister that replaces the live list during the
            // poll does not disturb this loop.
            IList<RegisteredSnmpDevice> registeredSnmpDevices = RegisteredSnmpDevices.Clone();
            IOidReferenceService refService = _mibReference;
            foreach (RegisteredSnmpDevice regEd in registeredSnmpDevices)
            {
                // The entropy must match the registration bytes exactly, so it is rebuilt with the
                // same steps from the stored time and MAC. For example, a device registered on day
                // 3 has every byte XORed with 10 again.
                DateTime dtNow = regEd.RegisteredTimestamp;

                int iTotalMinutes = (int)(dtNow.Ticks & 4294967295L);

                byte[] entropy = new byte[16];
                Array.Copy(Encoding.UTF8.GetBytes(regEd.MacAddress), entropy, Math.Min(regEd.MacAddress.Length, entropy.Length));
                Array.Copy(BitConverter.GetBytes(iTotalMinutes), 0, entropy, 12, 4);
                for (int i = 0; i < entropy.Length; i++)
                {
                    entropy[i] = (byte)(entropy[i] ^ (dtNow.Day + 7));
                }
                // Everything that can fail for one device, from IP parsing through DPAPI to SNMP,
                // falls to the catch below, so one bad device never stops the rest of the poll.
                try
                {
                    IPEndPoint address = new IPEndPoint(IPAddress.Parse(regEd.IPAddress), 161);
                    byte[] decrypted1 = ProtectedData.Unprotect(Convert.FromBase64String(regEd.Credential1), entropy, DataProtectionScope.LocalMachine);
                    string credential1 = Encoding.UTF8.GetString(decrypted1);

                    byte[] decrypted2 = ProtectedData.Unprotect(Convert.FromBase64String(regEd.Credential2), entropy, DataProtectionScope.LocalMachine);
                    string credential2 = Encoding.UTF8.GetString(decrypted2);

                    byte[] decrypted3 = ProtectedData.Unprotect(Convert.FromBase64String(regEd.Credential3), entropy, DataProtectionScope.LocalMachine);
                    string credential3 = Encoding.UTF8.GetString(decrypted3);

                    // A null RootOid, left by a failed sysObjectID probe at registration, throws
                    // here and sends the device to the fallback.
                    string rootOid = regEd.RootOid.ToString();
                    // The key joins root OID and MAC with a dash, such as 1.2.3-001122AABBCC, and
                    // the fallback below builds the same text to find the previous record.
                    SnmpDevice ed = new SnmpDevice
                    {
                        EndpointDefenderKey = $"{regEd.RootOid.ToString()}-{regEd.MacAddress}",
                        IPAddress = regEd.IPAddress,
                        Status = Model.EndpointDefenderStatus.Unknown,
                        ModelName = regEd.Model,
                        Manufacturer = regEd.Manufacturer,
                        SerialNumber = regEd.MacAddress,
                        MacAddress = IPUtility.CleanMac(regEd.MacAddress) ?? "",
                        RegisterTimestamp = regEd.RegisteredTimestamp
                    };
                    // Each getter below reads its value through the model object returned for this
                    // root OID, endpoint and set of decrypted credentials.
                    var snmpModel = SnmpModelAccess.GetModelInfo(rootOid, address, regEd.SnmpVersion, credential1, credential2, credential3, regEd.HashMethod, regEd.PrivacyMethod, refService);

                    ed.Name = snmpModel.GetSysDescription();
                    ed.Location = snmpModel.GetSysLocation();
                    ed.SnmpServices = snmpModel.GetSysServices();
                    ed.SubnetMask = snmpModel.GetIpv4Mask();
                    ed.ConnectionType = snmpModel.GetIpType();
                    ed.DnsServer = snmpModel.GetDnsServer();
                    ed.Firmware = snmpModel.GetFirmwareVersion();
                    ed.MaximumPoEPower = snmpModel.GetPoeBudget();
                    ed.PoeConsumptionPower = snmpModel.GetPoeConsumption();
                    ed.DhcpServerEnabled = snmpModel.GetDhcpServerEnabled();
                    ed.Gateway = snmpModel.GetGateway();

                    // MAC, port and neighbor tables are read only when sysServices reports the
                    // datalink bit; otherwise they stay unset.
                    if (ed.SnmpServices.HasValue)
                    {
                        // bridge service is active
                        if ((ed.SnmpServices & (int)SnmpServiceType.datalink) == (int)SnmpServiceType.datalink)
                        {
                            List<BridgeMacTableEntry> macEntries = new List<BridgeMacTableEntry>();
                            snmpModel.GetMacTable(macEntries);
                            foreach (BridgeMacTableEntry mae in macEntries)
                            {
                                // Each learned MAC address is tagged with the vendor returned by
                                // the OUI lookup.
                                var mae_vendor = _ouiLookupService.GetVendor(mae.FdbAddress);
                                mae.Vendor = mae_vendor;
                            }
                            ed.MacTable = macEntries.ToArray();

                            List<BridgePortEntry> portEntries = new List<BridgePortEntry>();
                            snmpModel.GetPortTable(portEntries);
                            ed.PortTable = portEntries.ToArray();
                            // Ports counts only the port table entries whose IfType is 6.
                            ed.Ports = ed.PortTable.Where(e => e.IfType == 6).Count();

                            // determine if neighbor tables have changed
                            uint? lastChangeTime = snmpModel.GetRemTablesLastChangeTime();
                            // The previous unit's device with the same cleaned MAC supplies the
                            // last known change time. When it equals the current one, the old LLDP
                            // table is reused and the neighbor walk is skipped.
                            if (lastChangeTime.HasValue && oldUnit != null && oldUnit.SnmpDevices != null)
                            {
                                // find last ed of this same eden and see if the last change time has changed
                                SnmpDevice lastEd = oldUnit.SnmpDevices.Where(sd => sd.MacAddress == ed.MacAddress).FirstOrDefault();
                                if (lastEd != null)
                                {
                                    if (lastEd.LastNeighborTableChange.HasValue)
                                    {
                                        // same change time and same eden, just copy the old ed
                                        if (lastChangeTime.Value == lastEd.LastNeighborTableChange.Value)
                                        {
                                            ed.LldpNeighborsTable = lastEd.LldpNeighborsTable;
                                        }
                                    }
                                }
                            }
                            // Still null when there was no previous device, no stored time, or a
                            // different time. The table is then walked, and the new change time is
                            // stored for the next poll.
                            if (ed.LldpNeighborsTable == null)
                            {
                                List<LldpNeighborsTableEntry> lldpEntries = new List<LldpNeighborsTableEntry>();
                                snmpModel.GetLldpRemTable(lldpEntries);
                                ed.LldpNeighborsTable = lldpEntries.ToArray();
                                ed.LastNeighborTableChange = lastChangeTime;
                            }
                        }
                    }


                    // Each successfully polled device gets a fresh CameraDefenseStatus.
                    ed.CameraDefenseStatus = new CameraDefenseStatus();

                    snmpDevices.Add(ed);
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, e, $"Error communicating with the SNMP Device ({regEd.IPAddress} - {regEd.MacAddress}).");

                    // The earlier entry is looked up by comparing EndpointDefenderKey with the
                    // key built from the root OID and MAC. When nothing matches, a placeholder is
                    // built from the registration data.
                    var endpointDefenderKey = $"{regEd.RootOid}-{regEd.MacAddress}";
                    // This yields null when there is no old unit, no device list or no key match,
                    // and the placeholder below is used. A null RootOid gives a key such as
                    // -001122AABBCC.
                    SnmpDevice snmpDevice = oldUnit?.SnmpDevices?.FirstOrDefault(e => e.EndpointDefenderKey == endpointDefenderKey)?.Clone();
                    snmpDevice ??= new SnmpDevice()
                    {
                        EndpointDefenderKey = endpointDefenderKey,
                        Name = $"{regEd.Model} ({regEd.MacAddress})",
                        Manufacturer = regEd.Manufacturer,
                        ModelName = regEd.Model,
                        SerialNumber = regEd.MacAddress,
                        Ports = 0,
                        Firmware = "",
                        MacAddress = regEd.MacAddress,
                        IPAddress = regEd.IPAddress,
                        SubnetMask = "255.255.255.0",
                        RegisterTimestamp = regEd.RegisteredTimestamp
                    };
                    // Whether reused or new, the record is marked Attention and carries the
                    // exception message, so the failure is visible while the last known data
                    // stays.
                    snmpDevice.Status = Model.EndpointDefenderStatus.Attention;
                    snmpDevice.StatusMessage = e.Message;

                    snmpDevices.Add(snmpDevice);
                }
            }
            return Task.FromResult(snmpDevices);
        }

        /// <summary>
        /// Returns null rather than throwing. The settings load passes the raw JSON through
        /// UpgradeRegisteredSnmpDevices, CheckRegisteredSnmpDevices runs only on a non-null result,
        /// and any exception is logged as a warning.
        /// </summary>
        private IList<RegisteredSnmpDevice> LoadRegisteredSnmpDevicesFromFile()
        {
            _logger.Log(Valrator.Libraries.CoreFramework.LogLevel.Debug, $"{nameof(LoadRegisteredSnmpDevicesFromFile)}");

            IList<RegisteredSnmpDevice> registeredSnmpDevices = null;
            try
            {
                registeredSnmpDevices = _settingsService.Load<IList<RegisteredSnmpDevice>>(SettingsService.SnmpDevicesFile, json => UpgradeRegisteredSnmpDevices(json));
                if (registeredSnmpDevices != null)
                {
                    registeredSnmpDevices = CheckRegisteredSnmpDevices(registeredSnmpDevices);
                }
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Warning, e, $"Unable to load unit from file: {e.Message}");
            }
            return registeredSnmpDevices;

        }
        private void SaveRegisteredSnmpDevicesFile(IList<RegisteredSnmpDevice> registeredSnmpDevices)
        {
            _logger.Log(LogLevel.Debug, $"{nameof(SaveRegisteredSnmpDevicesFile)}");
            try
            {
                // An empty list is saved as null, so an empty registration set reads back as null
                // and the constructor turns it into an empty list. Save errors are only logged,
                // which can leave the in-memory list and the file out of step.
                _settingsService.Save<IList<RegisteredSnmpDevice>>(registeredSnmpDevices != null && registeredSnmpDevices.Any() ? registeredSnmpDevices : null, SettingsService.SnmpDevicesFile);
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Warning, e, $"Unable to save unit to file: {e.Message}");
            }
        }

        /// <summary>
        /// Returns an unchanged deep copy of the stored JSON, so files load exactly as written.
        /// </summary>
        private JToken UpgradeRegisteredSnmpDevices(JToken registeredSnmpDevicesJson)
        {
            _logger.Log(LogLevel.Debug, $"{nameof(UpgradeRegisteredSnmpDevices)}");

            return registeredSnmpDevicesJson.DeepClone();
        }
        /// <summary>
        /// Rejects only a null list and otherwise returns the same instance; the loader never
        /// passes null.
        /// </summary>
        private IList<RegisteredSnmpDevice> CheckRegisteredSnmpDevices(IList<RegisteredSnmpDevice> registeredSnmpDevices)
        {
            if (registeredSnmpDevices == null)
            {
                throw new ArgumentNullException(nameof(registeredSnmpDevices));
            }

            _logger.Log(LogLevel.Debug, $"{nameof(CheckRegisteredSnmpDevices)}: {registeredSnmpDevices}");

            return registeredSnmpDevices;
        }
    }
}
