/*
 * Maps root OID strings to model definitions, which tell SnmpModelAccess.GetModelInfo which MIB
 * files to load and which access subclass to create. The table is static, built once when the type
 * is first used, and looked up by exact string.
 */
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.Snmp.SnmpModelAccess
{
    public class SnmpModelDefinition
    {
        public string Name;
        public string Manufacturer;
        /// <summary>
        /// Defaults to an empty array, so callers can loop over it without a null check when a
        /// model lists no MIB files.
        /// </summary>
        public string[] MibFiles = Array.Empty<string>();
        /// <summary>
        /// Null selects the base SnmpModelAccess. Otherwise the type must derive from it and have a
        /// public parameterless constructor, since Activator.CreateInstance builds it.
        /// </summary>
        public Type AccessClassType;

        /// <summary>
        /// Returns null for an unregistered root, and a null oidRoot makes ContainsKey throw
        /// ArgumentNullException. Keys are matched as exact text, not as parsed OIDs, so each
        /// component must be written the same way.
        /// </summary>
        public static SnmpModelDefinition GetSnmpModelDefinition(string oidRoot)
        {
            return oidModelLookup.ContainsKey(oidRoot) ? oidModelLookup[oidRoot] : null;
        }

        /// <summary>
        /// Each lookup returns the same shared instance, and its fields are public, so a change to
        /// one affects every later lookup. Entries that give only a name and manufacturer load no
        /// MIBs and use the base class. One entry lists MIB files but no subclass.
        /// </summary>
        private static readonly Dictionary<string, SnmpModelDefinition> oidModelLookup = new Dictionary<string, SnmpModelDefinition>()
        {
            { "1.3.6.1.4.1.9.6.1.95.10.6", new SnmpModelDefinition() { Name = "SG350-10MP", Manufacturer = "Cisco", MibFiles = new[] { "CISCOSB-mib.mib", "CISCOSBpoe.mib" }, AccessClassType = typeof(SG350_10P_ModelAccess) } },
            { "1.3.6.1.4.1.9.6.1.95.10.5", new SnmpModelDefinition() { Name = "SG350-10P", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.95.10.3", new SnmpModelDefinition() { Name = "SG350-10", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.95.10.10", new SnmpModelDefinition() { Name = "SG355-10P", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.10.3", new SnmpModelDefinition() { Name = "SG300-10MP", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.10.1", new SnmpModelDefinition() { Name = "SG300-10", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.10.2", new SnmpModelDefinition() { Name = "SG300-10P", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.20.1", new SnmpModelDefinition() { Name = "SG300-20", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.28.1", new SnmpModelDefinition() { Name = "SG300-28", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.28.2", new SnmpModelDefinition() { Name = "SG300-28P", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.83.52.1", new SnmpModelDefinition() { Name = "SG300-52", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.82.08.4", new SnmpModelDefinition() { Name = "SG300-08", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.82.08.1", new SnmpModelDefinition() { Name = "SG302-08", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.82.08.3", new SnmpModelDefinition() { Name = "SG302-08MP", Manufacturer = "Cisco" } },
            { "1.3.6.1.4.1.9.6.1.82.08.2", new SnmpModelDefinition() { Name = "SG302-08P", Manufacturer = "Cisco" } },

            { "1.3.6.1.4.1.32298.2.2.52", new SnmpModelDefinition() { Name = "CNGE20FX4TX16MS", Manufacturer = "comnet",
            MibFiles = new[] { "CNGE20FX4TX16MS.mib" }, AccessClassType = typeof(CNGE20FX4TX16MS_ModelAccess) } },
            { "1.3.6.1.4.1.32298.2.2.96", new SnmpModelDefinition() { Name = "CNGE3FE8MSPOE", Manufacturer = "comnet",
            MibFiles = new[] { "CN-CNGE3FE8MSPOE-MIB.mib" }, AccessClassType = typeof(CNGE3FE8MSPOE_ModelAccess) } },
            { "1.3.6.1.4.1.32298.2.2.26", new SnmpModelDefinition() { Name = "CNGE2FE8MSPOE+", Manufacturer = "comnet",
            MibFiles = new[] { "CNGE2FE8MSPOEPLUS.mib" } } },
            { "1.3.6.1.4.1.32298.2.2.93", new SnmpModelDefinition() { Name = "CNGE11FX3TX8MSPOE", Manufacturer = "comnet",
            MibFiles = new[] { "CN-CNGE11FX3TX8MSPOE-MIB.mib" }, AccessClassType = typeof(CNGE11FX3TX8MSPOE_ModelAccess) } },
        };
    }
}
