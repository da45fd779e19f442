/*
 * Holds one switch's identity, network settings, login and per-port list as a JSON-serialisable
 * object, and defines when two such records are equal. Each property reads and writes a private
 * field and is serialised under a camel-case name, leaving null strings and a null port list out
 * of the JSON. Equality compares every scalar field, normalising the MAC address first, while the
 * hash uses only the serial number.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.Monitoring.Switch
{
    //MPRO SWITCH SPECIFIC ---------------------------------------

    [JsonObject]
    public class MPROSwitchInfo : System.IEquatable<MPROSwitchInfo>
    {
        private string macAddress;
        private string ipAddress;
        private string subnet;
        private string gateway;
        private string firmwareVersion;
        private string username;
        private string password;
        private string modelName;
        private string serialNumber;
        private int portCount;
        /// <summary>
        /// The constructor creates this list empty, so callers can add ports without a null check;
        /// it plays no part in equality.
        /// </summary>
        private List<MPROSwitchPortInfo> portInfo;

        [JsonProperty("macAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress { get { return macAddress; } set { macAddress = value; } }

        [JsonProperty("ipAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string IPAddress { get { return ipAddress; } set { ipAddress = value; } }

        [JsonProperty("subnet", NullValueHandling = NullValueHandling.Ignore)]
        public string Subnet { get { return subnet; } set { subnet = value; } }

        [JsonProperty("gateway", NullValueHandling = NullValueHandling.Ignore)]
        public string Gateway { get { return gateway; } set { gateway = value; } }

        [JsonProperty("firmwareVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string FirmwareVersion { get { return firmwareVersion; } set { firmwareVersion = value; } }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get { return username; } set { username = value; } }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get { return password; } set { password = value; } }

        [JsonProperty("modelName", NullValueHandling = NullValueHandling.Ignore)]
        public string ModelName { get { return modelName; } set { modelName = value; } }

        [JsonProperty("serialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }

        /// <summary>
        /// The value is an int and is never null, so this setting never drops it, and 0 is written
        /// like any other count.
        /// </summary>
        [JsonProperty("portCount", NullValueHandling = NullValueHandling.Ignore)]
        public int PortCount { get { return portCount; } set { portCount = value; } }

        [JsonProperty("portInfo", NullValueHandling = NullValueHandling.Ignore)]
        public List<MPROSwitchPortInfo> PortInfo { get { return portInfo; } set { portInfo = value; } }

        public MPROSwitchInfo()
        {
            this.portInfo = new List<MPROSwitchPortInfo>();
        }

        public override string ToString()
        {
            // Null fields appear as empty text in the interpolated result.
            return $"{modelName} [{serialNumber}] - {ipAddress} ({macAddress}) [{firmwareVersion}]";
        }


        #region Equality

        /// <summary>
        /// We can set this to "compare" objects by serial number as  uniqie identifier  
        /// Our local private var 
        /// </summary>
        public override int GetHashCode()
        {
            // Any two records that Equals accepts have the same serial number, so they always
            // share a hash. A null serial hashes the same as an empty string.
            return (serialNumber ?? string.Empty).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null, or an object of another type, becomes null through the cast and so compares
            // as unequal.
            return Equals(obj as MPROSwitchInfo);
        }

        public bool Equals(MPROSwitchInfo other)
        {
            if (other == null)
            {
                return false;
            }

            // MAC Address goes through a whitewash to normalize any quirks to upper and no spaces, match
            var macLocal = macAddress == null ? null : this.macAddress.ToUpper().Replace("-", "").Replace(".", "").Replace(":", "").Replace(" ", "");
            // Both MACs are upper-cased and stripped of dashes, dots, colons and spaces before
            // they are compared. For example, "aa-bb-cc-dd-ee-ff" and "AA:BB:CC:DD:EE:FF" both
            // become "AABBCCDDEEFF". A null MAC matches only another null.
            var macOther = other.macAddress == null ? null : other.macAddress.ToUpper().Replace("-", "").Replace(".", "").Replace(":", "").Replace(" ", "");

            // String fields use ordinal, case-sensitive equality, and two nulls count as equal;
            // the port list is not compared.
            return
            ipAddress == other.ipAddress &&
            subnet == other.subnet &&
            gateway == other.gateway &&
            firmwareVersion == other.firmwareVersion &&
            username == other.username &&
            password == other.password &&
            modelName == other.modelName &&
            serialNumber == other.serialNumber &&
            portCount == other.portCount &&
            string.Equals(macLocal, macOther)
            ;
        }
        #endregion //Equality
    }
}
