/*
 * Maps one device record of the remote web API to and from JSON through Json.NET, and is the
 * element type of the device-list and threat-device responses. Each property is a plain get/set
 * pair over a private field, so every rule lives in the attributes and is enforced by the
 * serializer. JsonRequired keys throw JsonSerializationException on read when missing or null.
 * Optional keys marked NullValueHandling.Ignore are omitted on write when null and stay null when
 * absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	/// <summary>
	/// Opt-out member serialization: every public property is included, and its JsonProperty name,
	/// not the C# name, sets the snake_case key.
	/// </summary>
	[JsonObject]
	public class DeviceData
	{
		private string serialNumber;

		private string deviceName;

		private string dnsName;

		private DateTime added;

		private bool isOffline;

		/// <summary>
		/// Nullable, so an absent offline_date reads as null; nothing ties it to isOffline.
		/// </summary>
		private DateTime? offlineDate;

		private string policyName;

		private string agentVersion;

		private long filesAnalyzed;

		/// <summary>
		/// The counts below are int, while ThreatData keeps its same-named counts as long; a JSON
		/// number above int.MaxValue fails to read here.
		/// </summary>
		private int _unsafe;

		private int quarantined;

		private int waived;

		private int abnormal;

		private int exploitAttempts;

		/// <summary>
		/// Non-nullable, unlike Zone's nullable ZoneUpdateType, so a missing or null update_type is
		/// rejected instead of becoming null.
		/// </summary>
		private ZoneUpdateType updateType;

		private string lastUser;

		private List<string> macAddresses;

		private string osVersion;

		private List<Zone> zones;

		private List<string> ipAddresses;

		private bool requiresUpdate;

		private bool isSafe;

		private bool backgroundDetection;

		private string fileQuarantineStatus;

		private List<string> filePaths;

		private string policy;

		private DateTime? firstFound;

		private List<string> lastReportedUsers;

		private bool? running;

		private bool? autorun;

		private string detectedBy;

		/// <summary>
		/// Required: a missing or null serial_number throws on read, and a null SerialNumber throws
		/// on write.
		/// </summary>
		[JsonProperty("serial_number")]
		[JsonRequired]
		public string SerialNumber
		{
			get
			{
				return this.serialNumber;
			}
			set
			{
				this.serialNumber = value;
			}
		}

		[JsonProperty("device_name")]
		[JsonRequired]
		public string DeviceName
		{
			get
			{
				return this.deviceName;
			}
			set
			{
				this.deviceName = value;
			}
		}

		[JsonProperty("dns_name")]
		[JsonRequired]
		public string DnsName
		{
			get
			{
				return this.dnsName;
			}
			set
			{
				this.dnsName = value;
			}
		}

		/// <summary>
		/// Required value types can't be null in C#, so a never-set Added is written as
		/// DateTime.MinValue instead of failing.
		/// </summary>
		[JsonProperty("added")]
		[JsonRequired]
		public DateTime Added
		{
			get
			{
				return this.added;
			}
			set
			{
				this.added = value;
			}
		}

		[JsonProperty("is_offline")]
		[JsonRequired]
		public bool IsOffline
		{
			get
			{
				return this.isOffline;
			}
			set
			{
				this.isOffline = value;
			}
		}

		/// <summary>
		/// Ignore drops the key on write when null, and a JSON null on read leaves the property as
		/// it was.
		/// </summary>
		[JsonProperty("offline_date", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? OfflineDate
		{
			get
			{
				return this.offlineDate;
			}
			set
			{
				this.offlineDate = value;
			}
		}

		[JsonProperty("policy_name")]
		[JsonRequired]
		public string PolicyName
		{
			get
			{
				return this.policyName;
			}
			set
			{
				this.policyName = value;
			}
		}

		[JsonProperty("agent_version")]
		[JsonRequired]
		public string AgentVersion
		{
			get
			{
				return this.agentVersion;
			}
			set
			{
				this.agentVersion = value;
			}
		}

		/// <summary>
		/// long, so a file count above int.MaxValue still fits.
		/// </summary>
		[JsonProperty("files_analyzed")]
		[JsonRequired]
		public long FilesAnalyzed
		{
			get
			{
				return this.filesAnalyzed;
			}
			set
			{
				this.filesAnalyzed = value;
			}
		}

		[JsonProperty("unsafe")]
		[JsonRequired]
		public int Unsafe
		{
			get
			{
				return this._unsafe;
			}
			set
			{
				this._unsafe = value;
			}
		}

		[JsonProperty("quarantined")]
		[JsonRequired]
		public int Quarantined
		{
			get
			{
				return this.quarantined;
			}
			set
			{
				this.quarantined = value;
			}
		}

		[JsonProperty("waived")]
		[JsonRequired]
		public int Waived
		{
			get
			{
				return this.waived;
			}
			set
			{
				this.waived = value;
			}
		}

		[JsonProperty("abnormal")]
		[JsonRequired]
		public int Abnormal
		{
			get
			{
				return this.abnormal;
			}
			set
			{
				this.abnormal = value;
			}
		}

		[JsonProperty("exploit_attempts")]
		[JsonRequired]
		public int ExploitAttempts
		{
			get
			{
				return this.exploitAttempts;
			}
			set
			{
				this.exploitAttempts = value;
			}
		}

		/// <summary>
		/// StringEnumConverter writes the ZoneUpdateType member name rather than its number.
		/// </summary>
		[JsonProperty("update_type")]
		[JsonRequired]
		[JsonConverter(typeof(StringEnumConverter))]
		public ZoneUpdateType UpdateType
		{
			get
			{
				return this.updateType;
			}
			set
			{
				this.updateType = value;
			}
		}

		[JsonProperty("last_user")]
		[JsonRequired]
		public string LastUser
		{
			get
			{
				return this.lastUser;
			}
			set
			{
				this.lastUser = value;
			}
		}

		/// <summary>
		/// Required list: an empty JSON array gives an empty list, but a missing key or null
		/// throws.
		/// </summary>
		[JsonProperty("mac_addresses")]
		[JsonRequired]
		public List<string> MacAddresses
		{
			get
			{
				return this.macAddresses;
			}
			set
			{
				this.macAddresses = value;
			}
		}

		[JsonProperty("os_version")]
		[JsonRequired]
		public string OSVersion
		{
			get
			{
				return this.osVersion;
			}
			set
			{
				this.osVersion = value;
			}
		}

		/// <summary>
		/// Each element is read as a Zone with its own required keys, so one incomplete zone fails
		/// the whole device record.
		/// </summary>
		[JsonProperty("zones")]
		[JsonRequired]
		public List<Zone> Zones
		{
			get
			{
				return this.zones;
			}
			set
			{
				this.zones = value;
			}
		}

		[JsonProperty("ip_addresses")]
		[JsonRequired]
		public List<string> IPAddresses
		{
			get
			{
				return this.ipAddresses;
			}
			set
			{
				this.ipAddresses = value;
			}
		}

		[JsonProperty("requires_update")]
		[JsonRequired]
		public bool RequiresUpdate
		{
			get
			{
				return this.requiresUpdate;
			}
			set
			{
				this.requiresUpdate = value;
			}
		}

		[JsonProperty("is_safe")]
		[JsonRequired]
		public bool IsSafe
		{
			get
			{
				return this.isSafe;
			}
			set
			{
				this.isSafe = value;
			}
		}

		[JsonProperty("background_detection")]
		[JsonRequired]
		public bool BackgroundDetection
		{
			get
			{
				return this.backgroundDetection;
			}
			set
			{
				this.backgroundDetection = value;
			}
		}

		/// <summary>
		/// Optional from here on; several of these keys also exist in ThreatData, where first_found
		/// is required and file_paths stays optional.
		/// </summary>
		[JsonProperty("file_quarantine_status", NullValueHandling = NullValueHandling.Ignore)]
		public string FileQuarantineStatus
		{
			get
			{
				return this.fileQuarantineStatus;
			}
			set
			{
				this.fileQuarantineStatus = value;
			}
		}

		[JsonProperty("file_paths", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> FilePaths
		{
			get
			{
				return this.filePaths;
			}
			set
			{
				this.filePaths = value;
			}
		}

		[JsonProperty("policy", NullValueHandling = NullValueHandling.Ignore)]
		public string Policy
		{
			get
			{
				return this.policy;
			}
			set
			{
				this.policy = value;
			}
		}

		[JsonProperty("first_found", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? FirstFound
		{
			get
			{
				return this.firstFound;
			}
			set
			{
				this.firstFound = value;
			}
		}

		[JsonProperty("last_reported_users", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> LastReportedUsers
		{
			get
			{
				return this.lastReportedUsers;
			}
			set
			{
				this.lastReportedUsers = value;
			}
		}

		/// <summary>
		/// bool?, so an absent running reads as null and unknown stays distinct from false, unlike
		/// ThreatData.Running.
		/// </summary>
		[JsonProperty("running", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Running
		{
			get
			{
				return this.running;
			}
			set
			{
				this.running = value;
			}
		}

		/// <summary>
		/// Key is autorun here but auto_run in ThreatData, so the same flag uses different names in
		/// the two records.
		/// </summary>
		[JsonProperty("autorun", NullValueHandling = NullValueHandling.Ignore)]
		public bool? Autorun
		{
			get
			{
				return this.autorun;
			}
			set
			{
				this.autorun = value;
			}
		}

		[JsonProperty("detected_by", NullValueHandling = NullValueHandling.Ignore)]
		public string DetectedBy
		{
			get
			{
				return this.detectedBy;
			}
			set
			{
				this.detectedBy = value;
			}
		}
	}
}
