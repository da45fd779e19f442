/*
 * Reads switch information over SNMP version 2 or 3 through SharpSnmpLib. The GetModelInfo factory
 * picks a per-model subclass and loads that model's MIB files. Instance methods then walk the
 * LLDP, interface and bridge forwarding tables, or get single scalars. Every request goes through
 * the two static helpers, which choose the v2 or v3 Messenger call from the version string. Only
 * GetModelInfo fills the endpoint, credentials and OID reference service that the instances use.
 * The table methods run several subtree walks in a fixed order: the first walk creates the
 * entries, and later walks fill in their fields by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Valrator.Libraries.Model;
using Valrator.Libraries.Snmp.Model;

namespace Valrator.Libraries.Snmp.SnmpModelAccess
{
    public class SnmpModelAccess
    {
        /// <summary>
        /// Turns names such as LLDP-MIB::lldpRemSysName into OIDs for every request. The factory
        /// loads any model-specific MIB files into it before storing it here.
        /// </summary>
        protected IOidReferenceService _mibReference;

        /// <summary>
        /// Passed as the timeout of every get and walk. Messenger takes milliseconds, so 3000 is
        /// three seconds.
        /// </summary>
        public const int SnmpTimeout = 3000;
        protected IPEndPoint _receiver;
        /// <summary>
        /// Compared as exact text. The request helpers accept only "2" and "3" and throw
        /// ArgumentException for any other value.
        /// </summary>
        protected string _snmpVersion;
        /// <summary>
        /// Version 2 uses only this credential, as the community string. Version 3 passes all three
        /// credentials plus the hash and privacy method names.
        /// </summary>
        protected string _credential1;
        protected string _credential2;
        protected string _credential3;
        protected string _hashMethod;
        protected string _privacyMethod;

        /// <summary>
        /// Roots with no registered definition get the base class and load no MIB files. Model
        /// subclasses are built with Activator.CreateInstance, so each registered type needs a
        /// public parameterless constructor and must derive from this class for the cast to
        /// succeed. The connection fields are set afterwards because that constructor takes no
        /// arguments.
        /// </summary>
        public static SnmpModelAccess GetModelInfo(string oidRoot, IPEndPoint receiver, string snmpVersion, string credential1, string credential2, string credential3, string hashMethod, string privacyMethod, IOidReferenceService oidReferenceService)
        {
            SnmpModelAccess result;
            var modelDefinition = SnmpModelDefinition.GetSnmpModelDefinition(oidRoot);
            if (modelDefinition != null)
            {
                if (modelDefinition.AccessClassType != null)
                {
                    result = (SnmpModelAccess)Activator.CreateInstance(modelDefinition.AccessClassType);
                }
                else
                {
                    result = new SnmpModelAccess();
                }

                // The MIBs are loaded into the shared service before it is attached, so later name
                // lookups into model-specific modules can resolve. A definition with no files
                // keeps the empty default array and loads nothing.
                foreach (var fileName in modelDefinition.MibFiles)
                {
                    oidReferenceService.LoadModelMib(fileName);
                }
            }
            else
            {
                result = new SnmpModelAccess();
            }

            result._mibReference = oidReferenceService;

            result._receiver = receiver;
            result._snmpVersion = snmpVersion;
            result._credential1 = credential1;
            result._credential2 = credential2;
            result._credential3 = credential3;
            result._hashMethod = hashMethod;
            result._privacyMethod = privacyMethod;

            return result;
        }

        /// <summary>
        /// Sends one get for every variable in the list and returns the response variables. The
        /// version string chooses between the v2 community call and the v3 call.
        /// </summary>
        public static IList<Variable> SnmpGetRequest(string snmpVersion, IPEndPoint endpoint, string credential1, string credential2, string credential3, string hashMethod, string privacyMethod, IList<Variable> variableList, int timeout)
        {
            if (snmpVersion == "2")
            {
                return Messenger.Get(VersionCode.V2, endpoint, new OctetString(credential1), variableList, timeout);
            }

            if (snmpVersion == "3")
            {
                return Messenger.GetV3(endpoint, new OctetString(credential1), new OctetString(credential2),
                    new OctetString(credential3), hashMethod, privacyMethod, variableList, timeout);
            }

            throw new ArgumentException(@"Only V2 & V3 versions of snmp are supported");
        }

        /// <summary>
        /// Appends results to walkResult instead of returning them, which is why callers clear the
        /// list between walks. WithinSubtree ends the walk once it leaves the subtree of
        /// objectIdentifier.
        /// </summary>
        public static void SnmpWalkRequest(string snmpVersion, IPEndPoint receiver, string credential1, string credential2, string credential3, string hashMethod, string privacyMethod, ObjectIdentifier objectIdentifier,
            List<Variable> walkResult, int snmpTimeout, WalkMode withinSubtree)
        {
            if (snmpVersion == "2")
            {
                Messenger.Walk(VersionCode.V2, receiver, new OctetString(credential1),
                    objectIdentifier, walkResult, snmpTimeout, withinSubtree);
            }
            else if (snmpVersion == "3")
            {
                Messenger.WalkV3(receiver, new OctetString(credential1), new OctetString(credential2),
                    new OctetString(credential3), hashMethod, privacyMethod,
                    objectIdentifier, walkResult, snmpTimeout, withinSubtree);
            }
            else
            {
                throw new ArgumentException(@"Only V2 & V3 versions of snmp are supported");
            }
        }

        /// <summary>
        /// Builds one entry per remote neighbor from five walks of LLDP-MIB remote-table columns.
        /// The first walk decides which neighbors exist. Later walks only fill entries whose index
        /// was already seen and skip any others. Entries are appended to neighborsTable without
        /// clearing it.
        /// </summary>
        public virtual void GetLldpRemTable(List<LldpNeighborsTableEntry> neighborsTable)
        {
            var entryLookup = new Dictionary<int, LldpNeighborsTableEntry>();

            var objId = _mibReference.GetOid("LLDP-MIB::lldpRemChassisIdSubtype");
            var walkResult = new List<Variable>();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);

            foreach (var variable in walkResult)
            {
                var entry = new LldpNeighborsTableEntry();
                // Removing the column OID leaves the row index
                // lldpRemTimeMark.lldpRemLocalPortNum.lldpRemIndex. For a suffix of 0.3.1 the
                // entry gets arrival port 3 and is keyed by remote index 1.
                var id = variable.Id.ToNumerical().Skip(objId.ToNumerical().Length).ToArray();
                // Neighbors are keyed by the remote index alone, so two rows that share it on
                // different ports leave only the later row.
                var index = (int)id[2];

                // The subtype is kept so the chassis-id walk can tell whether the id holds a MAC
                // address.
                entry.ChassisIdSubtype = (variable.Data as Integer32).ToInt32();
                entry.ArrivalPortIndex = id[1];

                entryLookup[index] = entry;
            }

            walkResult.Clear();

            objId = _mibReference.GetOid("LLDP-MIB::lldpRemChassisId");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                // The last index component is the remote index, which matches the key taken from
                // id[2] in the first walk.
                var index = (int)variable.Id.ToNumerical().Last();

                if (!entryLookup.ContainsKey(index)) continue;

                var bytes = (variable.Data as OctetString).GetRaw();

                if (entryLookup[index].ChassisIdSubtype == (int)LldpChassisIdSubtype.macAddress)
                {
                    // Six raw bytes are a binary MAC. PhysicalAddress prints it as twelve
                    // uppercase hex digits with no separators, so bytes 00 1A 2B 3C 4D 5E become
                    // 001A2B3C4D5E.
                    if (bytes.Length == 6)
                    {
                        var addr = new PhysicalAddress(bytes);
                        entryLookup[index].MacAddress = addr.ToString();
                    }
                    else if (bytes.Length == 17)
                    {
                        // Seventeen bytes are read as text such as 00:1a:2b:3c:4d:5e. Removing
                        // colons and dashes gives 001a2b3c4d5e, keeping the device's letter case.
                        // Other lengths and non-MAC subtypes leave MacAddress unset.
                        entryLookup[index].MacAddress = variable.Data.ToString().Replace(":", "").Replace("-", "");
                    }
                }
            }

            walkResult.Clear();

            objId = _mibReference.GetOid("LLDP-MIB::lldpRemSysName");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var index = (int)variable.Id.ToNumerical().Last();
                if (!entryLookup.ContainsKey(index)) continue;

                entryLookup[index].SysName = variable.Data.ToString();
            }

            walkResult.Clear();

            objId = _mibReference.GetOid("LLDP-MIB::lldpRemSysDesc");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var index = (int)variable.Id.ToNumerical().Last();
                if (!entryLookup.ContainsKey(index)) continue;

                entryLookup[index].SysDesc = variable.Data.ToString();
            }

            walkResult.Clear();

            objId = _mibReference.GetOid("LLDP-MIB::lldpRemSysCapEnabled");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var index = (int)variable.Id.ToNumerical().Last();
                if (!entryLookup.ContainsKey(index)) continue;

                // The first octet of this BITS value holds the LldpSysCap flags, highest bit
                // first, so bridge plus router gives 0x20 | 0x08 = 0x28. Only that octet is kept,
                // and an empty value gives 0.
                var bytes = ((OctetString)variable.Data).GetRaw();
                entryLookup[index].SysCapEnabled = bytes.Length > 0 ? bytes[0] : (byte)0;
            }

            // Dictionary enumeration order is not defined, so neighbors are not guaranteed to
            // arrive in walk order.
            neighborsTable.AddRange(entryLookup.Values);
        }

        /// <summary>
        /// Collects interface rows from seven IF-MIB column walks, keyed by ifIndex, the last OID
        /// component. The ifDescr walk creates the entries. Every later walk indexes the dictionary
        /// directly, so an ifIndex that was missing from ifDescr throws KeyNotFoundException.
        /// </summary>
        public virtual void GetPortTable(List<BridgePortEntry> portTable)
        {
            var entryLookup = new Dictionary<int, BridgePortEntry>();

            var walkResult = new List<Variable>();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifDescr"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var entry = new BridgePortEntry();
                entry.IfIndex = (int) variable.Id.ToNumerical().Last();
                entry.IfDescription = variable.Data.ToString();
                entryLookup[entry.IfIndex] = entry;
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifType"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int)variable.Id.ToNumerical().Last();

                entryLookup[id].IfType = ((Integer32)variable.Data).ToInt32();
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifSpeed"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int)variable.Id.ToNumerical().Last();

                // ifSpeed is in bits per second. Integer division by 1,000,000 gives megabits, so
                // 100000000 becomes 100 and anything below 1,000,000 becomes 0.
                entryLookup[id].IfSpeed = ((Gauge32)variable.Data).ToUInt32() / 1000000;
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifInOctets"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int) variable.Id.ToNumerical().Last();

                // Counter32 values wrap at 2^32, so these are raw counter readings and not running
                // totals.
                entryLookup[id].IfInOctets = ((Counter32)variable.Data).ToUInt32();
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifOutOctets"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int) variable.Id.ToNumerical().Last();

                entryLookup[id].IfOutOctets = ((Counter32)variable.Data).ToUInt32();
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifAdminStatus"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int)variable.Id.ToNumerical().Last();

                // Values 1, 2 and 3 correspond to SnmpPortStatus up, down and testing.
                entryLookup[id].IfAdminStatus = ((Integer32)variable.Data).ToInt32();
            }

            walkResult.Clear();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, _mibReference.GetOid("IF-MIB::ifOperStatus"), walkResult, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in walkResult)
            {
                var id = (int)variable.Id.ToNumerical().Last();

                entryLookup[id].IfOperStatus = ((Integer32)variable.Data).ToInt32();
            }

            portTable.AddRange(entryLookup.Values);
        }

        /// <summary>
        /// Adds forwarding-database rows from dot1qTpFdbPort, then fills FdbStatus from a walk of
        /// dot1qTpFdbStatus. The port walk must come first, because status rows are matched against
        /// the entries it added.
        /// </summary>
        public virtual void GetMacTable(List<BridgeMacTableEntry> macTable)
        {
            var walkResult = new List<Variable>();

            var objId = _mibReference.GetOid("Q-BRIDGE-MIB::dot1qTpFdbPort");

            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);

            foreach (var variable in walkResult)
            {
                var entry = new BridgeMacTableEntry();

                var ids = variable.Id.ToNumerical();
                var index = objId.ToNumerical().Length;

                // The row index is an FDB id followed by six MAC octets. With seven suffix
                // components the first becomes VlanId, so 1.0.26.43.60.77.94 gives VlanId 1 and
                // MAC 001A2B3C4D5E. Otherwise VlanId keeps its default and the first six
                // components are read as the MAC.
                if (ids.Length - index == 7)
                {
                    entry.VlanId = (int)ids[index++];
                }

                // Each component is cast to byte, which keeps only its low eight bits.
                var bytes = Array.ConvertAll(ids.Skip(index).Take(6).ToArray(), element => (byte)element);
                entry.FdbAddress = (new PhysicalAddress(bytes)).ToString();
                // The column value is a bridge port number, stored in IfIndex unchanged.
                entry.IfIndex = ((Integer32) variable.Data).ToInt32();

                macTable.Add(entry);
            }

            walkResult.Clear();
            objId = _mibReference.GetOid("Q-BRIDGE-MIB::dot1qTpFdbStatus");

            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, objId, walkResult, SnmpTimeout, WalkMode.WithinSubtree);

            foreach (var variable in walkResult)
            {
                var ids = variable.Id.ToNumerical();
                var index = objId.ToNumerical().Length;

                // Status rows are always read as carrying the FDB id before the MAC, whatever
                // their length.
                var vlanId = (int)ids[index++];
                var macBytes = Array.ConvertAll(ids.Skip(index).Take(6).ToArray(), element => (byte)element);

                // Matching uses VlanId plus the same PhysicalAddress text built in the port walk.
                // A status row with no matching entry is dropped. Each row scans the whole list.
                var entry = macTable.FirstOrDefault(e => e.VlanId == vlanId && e.FdbAddress.Equals((new PhysicalAddress(macBytes)).ToString()));

                if (entry != null)
                {
                    entry.FdbStatus = ((Integer32)variable.Data).ToInt32();
                }
            }
        }

        /// <summary>
        /// Gets one scalar and returns its text. Returns null if the response is null or holds
        /// other than exactly one variable. There is no type check, so whatever value type the
        /// agent returns is turned into text.
        /// </summary>
        protected string GetSnmpString(Variable variable)
        {
            var entries = SnmpGetRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, new[] {variable}, SnmpTimeout);

            if (entries != null && entries.Count == 1)
            {
                return entries[0].Data.ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns null unless exactly one variable comes back and it is an Integer32. Any other
        /// type, such as a noSuchObject reply, gives null instead of a cast error.
        /// </summary>
        protected int? GetSnmpInteger(Variable variable)
        {
            var entries = SnmpGetRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, new[] {variable}, SnmpTimeout);
            if (entries != null && entries.Count == 1 && entries[0].Data.TypeCode == SnmpType.Integer32)
            {
                return ((Integer32) entries[0].Data).ToInt32();
            }
            return null;
        }

        /// <summary>
        /// Returns the whole response variable, OID and data together, under the same single-result
        /// rule.
        /// </summary>
        protected Variable GetSnmpObject(Variable variable)
        {
            var entries = SnmpGetRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, new[] {variable}, SnmpTimeout);
            if (entries != null && entries.Count == 1)
            {
                return (entries[0]);
            }
            return null;
        }

        /// <summary>
        /// Same rule as GetSnmpInteger, but the value must be a Gauge32.
        /// </summary>
        protected uint? GetSnmpGauge32(Variable variable)
        {
            var entries = SnmpGetRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, new[] {variable}, SnmpTimeout);
            if (entries != null && entries.Count == 1 && entries[0].Data.TypeCode == SnmpType.Gauge32)
            {
                return ((Gauge32)entries[0].Data).ToUInt32();
            }
            return null;
        }

        /// <summary>
        /// The value must be TimeTicks. The raw count is returned, in hundredths of a second.
        /// </summary>
        protected uint? GetSnmpTimeStamp(Variable variable)
        {
            var entries = SnmpGetRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, new[] {variable}, SnmpTimeout);
            if (entries != null && entries.Count == 1 && entries[0].Data.TypeCode == SnmpType.TimeTicks)
            {
                return ((TimeTicks)entries[0].Data).ToUInt32();
            }
            return null;
        }

        public virtual string GetSysDescription()
        {
            // The .0 suffix in the name passed to GetOid selects the scalar instance.
            var variable = new Variable(_mibReference.GetOid("SNMPV2-MIB::sysDescr.0"));

            return GetSnmpString(variable);
        }

        public virtual string GetSysLocation()
        {
            var variable = new Variable(_mibReference.GetOid("SNMPV2-MIB::sysLocation.0"));

            return GetSnmpString(variable);
        }

        public virtual int? GetSysServices()
        {
            var variable = new Variable(_mibReference.GetOid("SNMPV2-MIB::sysServices.0"));

            return GetSnmpInteger(variable);
        }

        public virtual uint? GetPoeBudget()
        {
            // Instance .1 is the first PSE group row. A reply of any type other than Gauge32 gives
            // null.
            var variable = new Variable(_mibReference.GetOid("POWER-ETHERNET-MIB::pethMainPsePower.1"));
            return GetSnmpGauge32(variable);
        }

        public virtual uint? GetPoeConsumption()
        {
            var variable = new Variable(_mibReference.GetOid("POWER-ETHERNET-MIB::pethMainPseConsumptionPower.1"));
            return GetSnmpGauge32(variable);
        }

        public virtual uint? GetRemTablesLastChangeTime()
        {
            // The result is a TimeTicks stamp, so comparing two readings shows whether the remote
            // table changed between them.
            var variable = new Variable(_mibReference.GetOid("LLDP-MIB::lldpStatsRemTablesLastChangeTime.0"));

            return GetSnmpTimeStamp(variable);
        }

        /// <summary>
        /// The base class has no source for this value and returns null. Being virtual, it can be
        /// overridden by a model subclass.
        /// </summary>
        public virtual string GetIpv4Mask()
        {
            return null;
        }

        public virtual string GetIpType()
        {
            return null;
        }

        public virtual string GetDnsServer()
        {
            return null;
        }

        public virtual string GetFirmwareVersion()
        {
            return null;
        }

        public virtual string GetGateway()
        {
            return null;
        }

        /// <summary>
        /// Null here means the base class cannot tell, which is not the same as false.
        /// </summary>
        public virtual bool? GetDhcpServerEnabled()
        {
            return null;
        }
    }
}
