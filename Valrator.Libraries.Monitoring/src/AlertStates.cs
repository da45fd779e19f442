/*
 * Holds per-alert state that is persisted as JSON in AlertStates.json beside the application, so
 * alert and trend flags survive a restart. The constructor seeds the fixed keys. Load reads the
 * file back through Utils.DeserializeObject. Save writes it through Utils.SerializeObject, or
 * deletes the file when given null, so a Load after Save(null) returns null. CameraDefenseAlerts
 * and CameraHealthAlerts are the values of the camera dictionaries, and every array in
 * CameraDefenseAlerts is sized by its maxPorts constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Valrator.Libraries.Core;
using Valrator.Libraries.Model;
using static Valrator.Libraries.Switch.Model.MediaWatcher;

namespace Valrator.Libraries.Monitoring
{
	[JsonObject]
	public class AlertStates
	{
		/// <summary>
		/// Processed and the three nullable counters below have no JsonRequired, so JSON without
		/// them leaves them null. Json.NET rejects JSON that lacks any property marked
		/// JsonRequired.
		/// </summary>
		[JsonProperty("processed")]
		public DateTime? Processed { get; set; }
        [JsonProperty("license")]
        public int? License { get; set; }
        [JsonProperty("warranty")]
        public int? Warranty { get; set; }
        [JsonProperty("applianceDefenseLicense")]
        public int? ApplianceDefenseLicense { get; set; }
        /// <summary>
        /// States, Trends and TrendCounts share one key set, the AlertTypeId values, and the
        /// constructor seeds the same two ids in each.
        /// </summary>
        [JsonProperty("states"), JsonRequired]
		public Dictionary<long, bool> States { get; set; }
		[JsonProperty("trends"), JsonRequired]
        public Dictionary<long, bool> Trends { get; set; }
		[JsonProperty("trendCounts"), JsonRequired]
        public Dictionary<long, int> TrendCounts { get; set; }
		/// <summary>
		/// Starts empty, unlike the traffic dictionaries, so reading an unseen key through the
		/// indexer throws KeyNotFoundException until an entry is added.
		/// </summary>
		[JsonProperty("powerSupplyTrendCounts"), JsonRequired]
        public Dictionary<string, int> PowerSupplyTrendCounts { get; set; }
		[JsonProperty("internalSwitchTrafficStates"), JsonRequired]
		public Dictionary<string, bool> InternalSwitchTrafficStates { get; set; }
		[JsonProperty("internalSwitchTrafficTrends"), JsonRequired]
		public Dictionary<string, bool> InternalSwitchTrafficTrends { get; set; }
		[JsonProperty("internalSwitchTrafficTrendCounts"), JsonRequired]
		public Dictionary<string, int> InternalSwitchTrafficTrendCounts { get; set; }
		[JsonProperty("snmpDeviceOfflineStates"), JsonRequired]
		public Dictionary<string, bool> SnmpDeviceOfflineStates { get; set; }
		[JsonProperty("snmpDeviceOfflineTrends"), JsonRequired]
		public Dictionary<string, bool> SnmpDeviceOfflineTrends { get; set; }
		[JsonProperty("snmpDeviceOfflineTrendCounts"), JsonRequired]
		public Dictionary<string, int> SnmpDeviceOfflineTrendCounts { get; set; }
		[JsonProperty("endpointDefenderOfflineStates"), JsonRequired]
		public Dictionary<string, bool> EndpointDefenderOfflineStates { get; set; }
		[JsonProperty("endpointDefenderOfflineTrends"), JsonRequired]
        public Dictionary<string, bool> EndpointDefenderOfflineTrends { get; set; }
		[JsonProperty("endpointDefenderOfflineTrendCounts"), JsonRequired]
        public Dictionary<string, int> EndpointDefenderOfflineTrendCounts { get; set; }
		[JsonProperty("cameraDefense"), JsonRequired]
        public Dictionary<string, CameraDefenseAlerts> CameraDefense { get; set; }
        [JsonProperty("cameraHealth"), JsonRequired]
        public Dictionary<string, CameraHealthAlerts> CameraHealth { get; set; }
        [JsonProperty("poeOverload"), JsonRequired]
        public Dictionary<string, PoeOverloadAlerts> PoeOverload { get; set; }

        /// <summary>
        /// Seeds each dictionary so lookups of the fixed keys succeed on a fresh instance. The two
        /// alert ids start at false and 0, the traffic maps hold inbound and outbound, and the
        /// per-device maps start empty.
        /// </summary>
        public AlertStates()
		{
			States = new Dictionary<long, bool>
			{
				{ AlertType.CpuTemperature.AlertTypeId, false },
				{ AlertType.InternalSwitchOffline.AlertTypeId, false },
			};

			Trends = new Dictionary<long, bool>
			{
				{ AlertType.CpuTemperature.AlertTypeId, false},
				{ AlertType.InternalSwitchOffline.AlertTypeId, false},
			};

			TrendCounts = new Dictionary<long, int>
			{
				{ AlertType.CpuTemperature.AlertTypeId, 0 },
				{ AlertType.InternalSwitchOffline.AlertTypeId, 0 },
			};

			PowerSupplyTrendCounts = new Dictionary<string, int>();

			InternalSwitchTrafficStates = new Dictionary<string, bool>
			{
				{ "inbound", false },
				{ "outbound", false },
			};

			InternalSwitchTrafficTrends = new Dictionary<string, bool>
			{
				{ "inbound", false },
				{ "outbound", false },
			};

			InternalSwitchTrafficTrendCounts = new Dictionary<string, int>
			{
				{ "inbound", 0 },
				{ "outbound", 0 },
			};

			EndpointDefenderOfflineStates = new Dictionary<string, bool>();
			EndpointDefenderOfflineTrends = new Dictionary<string, bool>();
			EndpointDefenderOfflineTrendCounts = new Dictionary<string, int>();

			SnmpDeviceOfflineStates = new Dictionary<string, bool>();
			SnmpDeviceOfflineTrends = new Dictionary<string, bool>();
			SnmpDeviceOfflineTrendCounts = new Dictionary<string, int>();

            // Each camera and PoE map starts with one entry under string.Empty that holds a fresh
            // alerts object, so a new instance already has one element to read.
            CameraDefense = new Dictionary<string, CameraDefenseAlerts>{{string.Empty, new CameraDefenseAlerts()}};
            CameraHealth = new Dictionary<string, CameraHealthAlerts>{{string.Empty, new CameraHealthAlerts()}};
            PoeOverload = new Dictionary<string, PoeOverloadAlerts>{{string.Empty, new PoeOverloadAlerts()}};
        }

        /// <summary>
        /// Returns null when the file is missing, so callers must handle null as well as a parsed
        /// instance. The path is built from BaseDirectory, not the working directory, and matches
        /// the path Save uses.
        /// </summary>
        public static AlertStates Load()
        {
	        var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlertStates.json");

	        if (!File.Exists(fileName))
		        return null;

	        var text = File.ReadAllText(fileName);

	        return Utils.DeserializeObject<AlertStates>(text);
		}

        /// <summary>
        /// Passing null removes the stored file instead of writing a JSON null, so the next Load
        /// returns null. Otherwise WriteAllText replaces any existing file with the serialized
        /// object.
        /// </summary>
        public static void Save(AlertStates alertStates)
        {
	        var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlertStates.json");

	        if (alertStates == null)
	        {
		        if (File.Exists(fileName))
					File.Delete(fileName);

		        return;
	        }

            File.WriteAllText(fileName, Utils.SerializeObject(alertStates));
        }
    }

    [JsonObject]
    public class CameraDefenseAlerts
	{
        /// <summary>
        /// Length of every per-port array below, so the valid indexes are 0 through 66.
        /// </summary>
        public const int maxPorts = 67;

        [JsonProperty("lastWhitelistEvents")]
		public global::Valrator.Libraries.Switch.Model.WhitelistViolation[] LastWhitelistEvents { get; set; }
		[JsonProperty("lastUnauthMacEvents")]
		public string[] LastUnauthMacEvents { get; set; }
		[JsonProperty("lastMacSpoofEvents")]
		public string[] LastMacSpoofEvents { get; set; }
        [JsonProperty("lastDefaultPassEvents")]
		public string[] LastDefaultPassEvents { get; set; }
		[JsonProperty("lastCommonPassEvents")]
		public string[] LastCommonPassEvents { get; set; }
		[JsonProperty("lastProhibitedPassEvents")]
		public string[] LastProhibitedPassEvents { get; set; }
        [JsonProperty("lastTcpFloodEvents")]
        public string[] LastTcpFloodEvents { get; set; }
        [JsonProperty("lastAuthFloodEvents")]
        public string[] LastAuthFloodEvents { get; set; }

        /// <summary>
        /// The string arrays start with all 67 elements null. The loop fills every whitelist slot
        /// with a new WhitelistViolation, so any index there can be read without a null check.
        /// </summary>
        public CameraDefenseAlerts()
		{
			LastWhitelistEvents = new global::Valrator.Libraries.Switch.Model.WhitelistViolation[maxPorts];
			LastUnauthMacEvents = new string[maxPorts];
			LastMacSpoofEvents = new string[maxPorts];
			LastDefaultPassEvents = new string[maxPorts];
			LastCommonPassEvents = new string[maxPorts];
			LastProhibitedPassEvents = new string[maxPorts];
            LastTcpFloodEvents = new string[maxPorts];
            LastAuthFloodEvents = new string[maxPorts];

			for (int idx = 0; idx < maxPorts; idx++)
			{
				LastWhitelistEvents[idx] = new global::Valrator.Libraries.Switch.Model.WhitelistViolation();
			}
		}
	}

	[JsonObject]
	public class CameraHealthAlerts
	{
		[JsonProperty("lastEvents"), JsonRequired]
        public List<Tuple<string, MonitoringRule.Violation>> LastEvents { get; set; }

		/// <summary>
		/// LastEvents starts as an empty list, and each entry pairs a string with a
		/// MonitoringRule.Violation.
		/// </summary>
		public CameraHealthAlerts()
		{
            LastEvents = new List<Tuple<string, MonitoringRule.Violation>>();
		}
    }
}
