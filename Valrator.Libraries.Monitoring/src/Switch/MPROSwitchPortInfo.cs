/*
 * Holds one switch port's configuration, packet counters, PoE readings and MAC binding, and maps
 * each property to a camelCase JSON key through Newtonsoft.Json. NullValueHandling.Ignore can only
 * affect the string properties, because the other properties are non-nullable value types.
 * Equality compares configuration fields only: mode strings are compared without regard to case,
 * and MAC addresses are compared after their separators are stripped. The hash uses just the port
 * number, which stays consistent with equality because equal objects always share a number.
 */
using System;
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Switch;

namespace Valrator.Libraries.Monitoring.Switch
{
    [JsonObject]
    public class MPROSwitchPortInfo : IEquatable<MPROSwitchPortInfo>
    {
        private int number;
        /// <summary>
        /// Number is the only input to GetHashCode, so changing it while the object is a dictionary
        /// key or set member leaves the entry under its old hash.
        /// </summary>
        [JsonProperty("number", NullValueHandling = NullValueHandling.Ignore)]
        public int Number
        {
            get { return this.number; }
            set
            {
                this.number = value;
            }
        }

        private bool enabled;
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                this.enabled = value;
            }
        }

        private string mode;
        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string Mode
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
            }
        }

        private bool flowControl;
        [JsonProperty("flowControl", NullValueHandling = NullValueHandling.Ignore)]
        public bool FlowControl
        {
            get { return this.flowControl; }
            set
            {
                this.flowControl = value;
            }
        }

        private long linkSpeed;
        [JsonProperty("linkSpeed", NullValueHandling = NullValueHandling.Ignore)]
        public long LinkSpeed
        {
            get { return this.linkSpeed; }
            set
            {
                this.linkSpeed = value;
            }
        }

        /// <summary>
        /// The packet counters are excluded from Equals, so two snapshots of the same port with
        /// different traffic still compare equal.
        /// </summary>
        private long txPackets;
        [JsonProperty("txPackets", NullValueHandling = NullValueHandling.Ignore)]
        public long TxPackets
        {
            get { return this.txPackets; }
            set
            {
                this.txPackets = value;
            }
        }

        private long rxPackets;
        [JsonProperty("rxPackets", NullValueHandling = NullValueHandling.Ignore)]
        public long RxPackets
        {
            get { return this.rxPackets; }
            set
            {
                this.rxPackets = value;
            }
        }

        private bool poeEnabled;
        [JsonProperty("poeEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool PoEEnabled
        {
            get { return this.poeEnabled; }
            set
            {
                this.poeEnabled = value;
            }
        }

        /// <summary>
        /// PoE voltage, current, power and the overloaded flag are excluded from Equals, so
        /// changing readings alone never makes two instances unequal.
        /// </summary>
        private double poeVoltage;
        [JsonProperty("poeVoltage", NullValueHandling = NullValueHandling.Ignore)]
        public double PoEVoltage
        {
            get { return this.poeVoltage; }
            set
            {
                this.poeVoltage = value;
            }
        }

        private double poeCurrent;
        [JsonProperty("poeCurrent", NullValueHandling = NullValueHandling.Ignore)]
        public double PoECurrent
        {
            get { return this.poeCurrent; }
            set
            {
                this.poeCurrent = value;
            }
        }

        private double poePower;
        [JsonProperty("poePower", NullValueHandling = NullValueHandling.Ignore)]
        public double PoEPower
        {
            get { return this.poePower; }
            set
            {
                this.poePower = value;
            }
        }

        private bool poeOverloaded;
        [JsonProperty("poeOverloaded", NullValueHandling = NullValueHandling.Ignore)]
        public bool PoEOverloaded
        {
            get { return this.poeOverloaded; }
            set
            {
                this.poeOverloaded = value;
            }
        }

        private string poeMode;
        [JsonProperty("poeMode", NullValueHandling = NullValueHandling.Ignore)]
        public string PoEMode
        {
            get { return this.poeMode; }
            set
            {
                this.poeMode = value;
            }
        }

        private int poeClass;
        [JsonProperty("poeClass", NullValueHandling = NullValueHandling.Ignore)]
        public int PoEClass
        {
            get { return this.poeClass; }
            set
            {
                this.poeClass = value;
            }
        }

        private bool macBindingEnabled;
        [JsonProperty("macBindingEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool MacBindingEnabled
        {
            get { return this.macBindingEnabled; }
            set
            {
                this.macBindingEnabled = value;
            }
        }

        private string macAddress;
        [JsonProperty("macAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress
        {
            get { return this.macAddress; }
            set
            {
                this.macAddress = value;
            }
        }

        /// <summary>
        /// Chains to port 0 with binding off and no MAC; a parameterless constructor also gives the
        /// JSON deserializer an instance to fill in.
        /// </summary>
        public MPROSwitchPortInfo() : this(0) { }

        public MPROSwitchPortInfo(int number) : this(number, false, null) { }

        /// <summary>
        /// Only the number and MAC binding are set here; every other field keeps its default of
        /// false, 0 or null.
        /// </summary>
        public MPROSwitchPortInfo(int number, bool macBindingEnabled, string macAddress)
        {
            this.number = number;
            this.macBindingEnabled = macBindingEnabled;
            this.macAddress = macAddress;
        }

        public override string ToString()
        {
            // For example, port 3 with MAC "aa:bb" and binding on gives "3 - aa:bb (True)"; a null
            // MAC gives "3 -  (False)".
            return string.Format("{0} - {1} ({2})", number, macAddress, macBindingEnabled);
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // Hashing only the number is enough, because Equals requires equal numbers before any
            // other field can make two instances equal.
            return number.GetHashCode();
        }

        public override bool Equals(object obj)
        { 
            // The as-cast yields null for objects of other types, so they fall into the null check
            // and compare unequal.
            return Equals(obj as MPROSwitchPortInfo);
        }

        public bool Equals(MPROSwitchPortInfo other)
        {
            if (other == null)
            {
                return false;
            }

            // Normalization lets notations differ: "aa-bb-cc-dd-ee-ff" and "AABB.CCDD.EEFF" both
            // become "AABBCCDDEEFF". A null MAC stays null through the ?. chain.
            string value1 = macAddress?.ToUpper().Replace("-", "").Replace(".", "").Replace(":", "").Replace(" ", "");
            string value2 = other.macAddress?.ToUpper().Replace("-", "").Replace(".", "").Replace(":", "").Replace(" ", "");

            // Two null MACs, or two null modes, compare equal, while null against a non-null value
            // is unequal; the mode and poeMode strings are matched without regard to case.
            return number == other.number && enabled == other.enabled && flowControl == other.flowControl && linkSpeed == other.linkSpeed && 
                poeEnabled == other.poeEnabled && poeClass == other.poeClass && macBindingEnabled == other.macBindingEnabled &&
                string.Equals(mode, other.mode, StringComparison.OrdinalIgnoreCase) && string.Equals(poeMode, other.poeMode, StringComparison.OrdinalIgnoreCase) && 
                string.Equals(value1, value2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
