/*
 * Describes one registered device as read from JSON: its name, location, model, serial, firmware,
 * addresses, status and flags, plus three optional tables and a registration time. Every field
 * apart from the three tables is required. Each property is a plain wrapper over its private
 * field, with no checks or conversions.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class RegisteredDeviceDto
    {
        private string name;
        private string location;
        private string model;
        private string serial;
        /// <summary>
        /// This field is exposed as FirmwareVersion under the JSON key firmwareVersion, not under
        /// the field's own name.
        /// </summary>
        private string fwVersion;
        private string macAddress;
        private string ipAddress;
        private string status;
        private bool isLicensed;
        private bool isSwitch;

        /// <summary>
        /// The type comes from Valrator.Libraries.Model, and its key cameraDefenseStatus is
        /// required like the string fields.
        /// </summary>
        private CameraDefenseStatus cameraDefenseStatus;

        private BridgeMacTableEntry[] macTable;

        private BridgePortEntry[] portTable;

        private LldpNeighborsTableEntry[] lldpNeighborsTable;

        private DateTime registeredTimestamp;

        [JsonProperty("name")]
        [JsonRequired]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [JsonProperty("location")]
        [JsonRequired]
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        [JsonProperty("model")]
        [JsonRequired]
        public string Model
        {
            get
            {
                return model;
            }
            set { model = value; }
        }

        [JsonProperty("serial")]
        [JsonRequired]
        public string Serial
        {
            get
            {
                return serial;
            }
            set { serial = value; }
        }

        [JsonProperty("firmwareVersion")]
        [JsonRequired]
        public string FirmwareVersion
        {
            get
            {
                return fwVersion;
            }
            set { fwVersion = value; }
        }

        [JsonProperty("mac")]
        [JsonRequired]
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        [JsonProperty("ip")]
        [JsonRequired]
        public string IPAddress
        {
            get
            {
                return ipAddress;
            }
            set { ipAddress = value; }
        }

        [JsonProperty("status")]
        [JsonRequired]
        public string Status
        {
            get
            {
                return status;
            }
            set { status = value; }
        }

        /// <summary>
        /// The required bool keys isLicensed and isSwitch must be present in the payload. A missing
        /// key fails deserialization even though false would be the default.
        /// </summary>
        [JsonProperty("isLicensed")]
        [JsonRequired]
        public bool IsLicensed
        {
            get { return isLicensed; }
            set { isLicensed = value; }
        }

        [JsonProperty("isSwitch")]
        [JsonRequired]
        public bool IsSwitch
        {
            get { return isSwitch; }
            set { isSwitch = value; }
        }

        [JsonProperty("cameraDefenseStatus")]
        [JsonRequired]
        public CameraDefenseStatus CameraDefenseStatus
        {
            get
            {
                return cameraDefenseStatus;
            }
            set { cameraDefenseStatus = value; }
        }

        /// <summary>
        /// MacTable, PortTable and LldpNeighborsTable carry no JsonProperty, so Json.NET uses the
        /// property names as keys and treats them as optional. A missing table stays null rather
        /// than becoming an empty array, so readers must check for null.
        /// </summary>
        public BridgeMacTableEntry[] MacTable
        {
            get { return macTable; }
            set { macTable = value; }
        }

        public BridgePortEntry[] PortTable
        {
            get { return portTable; }
            set { portTable = value; }
        }
    

        public LldpNeighborsTableEntry[] LldpNeighborsTable
        {
            get
            { return lldpNeighborsTable; }
            set
            { lldpNeighborsTable = value; }
        }

        /// <summary>
        /// DateTime is a value type, so under JsonRequired a missing or null registeredTimestamp
        /// fails instead of becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("registeredTimestamp")]
        [JsonRequired]
        public DateTime RegisteredTimestamp
        {
            get { return registeredTimestamp; }
            set { registeredTimestamp = value; }
        }
    }
}
