/*
 * Defines the catalog of alert kinds: each AlertType pairs a numeric ID with a name, category,
 * description, message template and severity, and 35 shared static instances with IDs 1 through 35
 * form the built-in set. GetAlertType maps an ID to its shared instance, while AllAlertTypes,
 * CriticalAlertTypes and the methods behind them hand out fresh copies made by Clone, so editing a
 * list entry leaves the shared instances untouched. Adding a type means adding a static instance,
 * a case in GetAlertType and an entry in GetAllAlertTypes, keeping all three in step.
 * GetEventLogType turns a Windows event alert's message back into a label chosen by its event ID.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Valrator.Libraries.Model
{
	/// <summary>
	/// On deserialization AlertTypeId must be present because of JsonRequired; the other properties
	/// may be absent and stay null or at their default.
	/// </summary>
	[JsonObject]
	public class AlertType : ICloneable
	{
		#region Alert Type Categories

		/// <summary>
		/// Category names are plain strings rather than an enum, so Category accepts any text; a
		/// string comparison against Category must match these spellings exactly, including the
		/// slash in Online/Offline and the space in VMS Health.
		/// </summary>
		public static class Categories
		{
			public static readonly string Cybersecurity = "Cybersecurity";
			public static readonly string Server = "Server";
			public static readonly string IoT = "IoT";
			public static readonly string OnlineOffline = "Online/Offline";
			public static readonly string Expiration = "Expiration";
			public static readonly string Vms = "VMS Health";
		}

		#endregion


		#region Properties

		/// <summary>
		/// Key that GetAlertType switches on; the built-in instances use 1 through 35 with no gaps
		/// or repeats, and a new type needs the next unused number.
		/// </summary>
		[JsonProperty("alertTypeId"), JsonRequired]
		public long AlertTypeId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("category")]
		public string Category { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Message template whose brace tokens, such as {port} or {check-in}, are placeholders;
		/// nothing in this class substitutes them.
		/// </summary>
		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("severity")]
		public AlertSeverity Severity { get; set; }

		#endregion


		#region Static

		#region Pre-Defined Alert Type Instances

		/// <summary>
		/// ID 1; ToString on it gives "[1][Online/Offline] Server Offline (Severity: Critical)".
		/// The 15 minutes in its Description is display text only, as no timer here enforces it;
		/// ServerOnline (ID 19) carries the same {check-in} token for the return.
		/// </summary>
		public static readonly AlertType ServerOffline = new AlertType
		{
			AlertTypeId = 1L,
			Name = "Server Offline",
			Category = AlertType.Categories.OnlineOffline,
			Description = "Notifies when a server has not communicated with Valrator Monitor for 15 minutes.",
			Text = "Server went offline. :: Last check-in: {check-in}", 
			Severity = AlertSeverity.Critical
		};

		public static readonly AlertType DiskHealth = new AlertType
		{
			AlertTypeId = 2L,
			Name = "Disk Health",
			Category = AlertType.Categories.Server,
			Description = "Storage disk errors, disk missing, or disk failure notifications.",
			Text = "Hard disk {bay} ({serial}) reported {status} :: Status Message: {message}",
			Severity = AlertSeverity.Critical
		};

		public static readonly AlertType RaidHealth = new AlertType
		{
			AlertTypeId = 3L,
			Name = "RAID Health",
			Category = AlertType.Categories.Server,
			Description = "RAID array advice messages indicating issues or failure.",
			Text = "RAID array {name} reported {status} :: Status Message: {message}",
			Severity = AlertSeverity.Critical
		};
		
		public static readonly AlertType MalwareProtection = new AlertType
		{
			AlertTypeId = 4L,
			Name = "Malware Protection",
			Category = AlertType.Categories.Cybersecurity,
			Description = "Alerts when malware and related cyber threats has been detected, quarantined, or blocked.",
			Text = "Malware {threat} detected. {status}.",
			Severity = AlertSeverity.Warning
		};
		
		public static readonly AlertType UnauthorizedDevice = new AlertType
		{
			AlertTypeId = 5L,
			Name = "Unauthorized Device",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A device with a MAC address that does not match the bound MAC has been found.",
			Text = "An unauthorized MAC address has been detected on switch port {port} :: Expected MAC: {expected} - Detected MAC: {detected} ({vendor}) ", 
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType DefaultPassword = new AlertType
		{
			AlertTypeId = 6L,
			Name = "Default Password",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A default password has been used to secure a device.",
			Text = "An attempt to login to a device using a default password has been detected on switch port {port} :: Camera MAC: {mac} ({vendor})", 
			Severity = AlertSeverity.Warning
		};
		
		public static readonly AlertType CommonPassword = new AlertType
		{
			AlertTypeId = 7L,
			Name = "Common Password",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A common password has been used to secure a device.",
			Text = "An attempt to login to a device using a common password has been detected on switch port {port} :: Camera MAC: {mac} ({vendor})", 
			Severity = AlertSeverity.Warning
		};
		
		/// <summary>
		/// {port} and {ipPort} are separate tokens: the first is the switch port, the second the IP
		/// port shown next to {ipProto}.
		/// </summary>
		public static readonly AlertType WhitelistViolation = new AlertType
		{
			AlertTypeId = 8L,
			Name = "Whitelist Violation",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A device is attempting to access an unauthorized network.",
			Text = "A whitelist violation has been detected on switch port {port} :: Violation Type: {violationType} - Source: {source} - Destination: {destination} - Port: {ipPort} ({ipProto})", 
			Severity = AlertSeverity.Warning
		};
		
		/// <summary>
		/// The unit is written into the text after {temperature}, so the value supplied should be a
		/// bare number, e.g. 85 renders as "85 deg. C".
		/// </summary>
		public static readonly AlertType CpuTemperature = new AlertType
		{
			AlertTypeId = 9L,
			Name = "CPU Temperature",
			Category = AlertType.Categories.Server,
			Description = "The CPU temperature is too high.",
			Text = "The CPU temperature has exceeded the recommended threshold for stable operation. :: Temperature: {temperature} deg. C", 
			Severity = AlertSeverity.Critical
		};
		
		/// <summary>
		/// {direction} fills the word before "switch traffic" and {rate} is shown in Mbps. This
		/// type is in GetCriticalAlertTypes even though its Severity is Error.
		/// </summary>
		public static readonly AlertType InternalSwitchTraffic = new AlertType
		{
			AlertTypeId = 10L,
			Name = "Internal Switch Traffic",
			Category = AlertType.Categories.Server,
			Description = "The internal switch traffic rate is too high.",
			Text = "The {direction} switch traffic has exceeded the recommended rate. :: Rate: {rate} Mbps", 
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType InternalSwitchOffline = new AlertType
		{
			AlertTypeId = 11L,
			Name = "Internal Switch Offline",
			Category = AlertType.Categories.OnlineOffline,
			Description = "Notifies when Valrator Monitor cannot communicate with a ServerSwitchIQ switch.",
			Text = "Valrator Monitor on {model} ({serial}) cannot communicate with the ServerSwitchIQ switch ({swIPAddress})." ,
			Severity = AlertSeverity.Critical
		};
		
		public static readonly AlertType EndpointDefenderOffline = new AlertType
		{
			AlertTypeId = 12L,
			Name = "EndpointDefender Offline",
			Category = AlertType.Categories.OnlineOffline,
			Description = "Notifies when Valrator Monitor cannot communicate with an EndpointDefender.",
			Text = "Valrator Monitor on {model} ({serial}) cannot communicate with the EndpointDefender {edModel} ({edSerial}) [{edIPAddress}].",
			Severity = AlertSeverity.Critical
		};
		
		/// <summary>
		/// The Expiration types (IDs 13, 24, 32, 33) each place a single {message} token right
		/// after the noun, so the supplied text has to complete the sentence.
		/// </summary>
		public static readonly AlertType LicenseExpiration = new AlertType
		{
			AlertTypeId = 13L,
			Name = "License Expiration",
			Category = AlertType.Categories.Expiration,
			Description = "Notifies when the Valrator Monitor license is expiring.",
			Text = "The Valrator Monitor license {message}! Contact Valrator to renew.",
			Severity = AlertSeverity.Warning
		};
		
		/// <summary>
		/// VideoLoss and AudioLoss share the {port} and {startTime} tokens; the five-minute windows
		/// in their Descriptions, and the four-times-in-five-minutes rule of ExcessiveReconnects,
		/// are display text that nothing here enforces.
		/// </summary>
		public static readonly AlertType VideoLoss = new AlertType
		{
			AlertTypeId = 14L,
			Name = "Video Loss",
			Category = AlertType.Categories.IoT,
			Description = "No RTP or MJPEG video has been detected on this port for 5 minutes or the bitrate of video has been zero for 5 minutes.",
			Text = "No valid video stream was detected from switch port {port} since {startTime}",
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType AudioLoss = new AlertType
		{
			AlertTypeId = 15L,
			Name = "Audio Loss",
			Category = AlertType.Categories.IoT,
			Description = "No RTP audio has been detected on this port for 5 minutes or the bitrate has been zero for 5 minutes.",
			Text = "No valid audio stream was detected from switch port {port} since {startTime}",
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType ExcessiveReconnects = new AlertType
		{
			AlertTypeId = 16L,
			Name = "Excessive Reconnects",
			Category = AlertType.Categories.IoT,
			Description = "A stream with the same media format from the same source IP and to the same destination IP has been generated 4 times within 5 minutes.",
			Text = "Excessive {mediaType} stream reconnects have been detected from switch port {port} since {startTime}",
			Severity = AlertSeverity.Warning
		};
		
		public static readonly AlertType MacSpoofing = new AlertType
		{
			AlertTypeId = 17L,
			Name = "MAC Spoofing",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A device with the correct MAC address but a mismatched POE state has been found.",
			Text = "A spoofed MAC address has been detected on switch port {port} :: Spoofed MAC: {detected} ({vendor}) ", 
			Severity = AlertSeverity.Error
		};
		
		/// <summary>
		/// Its template "{source} ({eventId}): {message}" yields the shape regEventLog parses,
		/// which is how GetEventLogType recovers the event ID from a rendered message; changing one
		/// without the other stops that lookup from matching.
		/// </summary>
		public static readonly AlertType WindowsEvent = new AlertType
		{
			AlertTypeId = 18L,
			Name = "Windows Event Alert",
			Category = AlertType.Categories.Server,
			Description = "The Windows event log has an event of interest.",
			Text = "{source} ({eventId}): {message}",
			Severity = AlertSeverity.Error
		};
		
		/// <summary>
		/// Recovery counterpart of ID 1 with Informational severity; IDs are assigned in order of
		/// addition, not grouped by pair.
		/// </summary>
		public static readonly AlertType ServerOnline = new AlertType
		{
			AlertTypeId = 19L,
			Name = "Server Online",
			Category = AlertType.Categories.OnlineOffline,
			Description = "Notifies when a server has returned online after going offline.",
			Text = "Server returned online. :: Last check-in: {check-in}", 
			Severity = AlertSeverity.Informational
			};
		
		public static readonly AlertType PoeRebootUponLoss = new AlertType
		{
			AlertTypeId = 20L,
			Name = "PoE Reboot Upon Loss",
			Category = AlertType.Categories.IoT,
			Description = "When video or audio loss has been detected on a port, the PoE of the port is toggled in an attempt to reboot the device and restore streaming.",
			Text = "PoE was toggled in an attempt to recover streaming from switch port {port}",
			Severity = AlertSeverity.Warning
		};
        
		public static readonly AlertType ProhibitedPassword = new AlertType
		{
			AlertTypeId = 21L,
			Name = "Prohibited Password",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A prohibited password has been used to secure a device.",
			Text = "An attempt to login to a device using a prohibited password has been detected on switch port {port} :: Camera MAC: {mac} ({vendor})", 
			Severity = AlertSeverity.Warning
		};
        /// <summary>
        /// DenialOfServiceAttack and BruteForceAttack use the same three tokens, {mac}, {ipAddress}
        /// and {port}, and differ only in wording and ID.
        /// </summary>
        public static readonly AlertType DenialOfServiceAttack = new AlertType
		{
			AlertTypeId = 22L,
			Name = "Denial of Service Attack",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A denial of service attack has been dectected.",
			Text = "A denial of service attack has been detected targeting MAC address {mac} at IP Address {ipAddress} on switch port {port}.", 
			Severity = AlertSeverity.Warning
		};
        public static readonly AlertType BruteForceAttack = new AlertType
		{
			AlertTypeId = 23L,
			Name = "Brute-Force Attack",
			Category = AlertType.Categories.Cybersecurity,
			Description = "A brute-force attack has been dectected.",
			Text = "A brute-force attack has been detected targeting MAC address {mac} at IP Address {ipAddress} on switch port {port}.", 
			Severity = AlertSeverity.Warning
		};
		
		public static readonly AlertType SubscriptionExpiration = new AlertType
		{
			AlertTypeId = 24L,
			Name = "Subscription Expiration",
			Category = AlertType.Categories.Expiration,
			Description = "Notifies when the Valrator Monitor subscription is expiring.",
			Text = "The Valrator Monitor subscription {message}.",
			Severity = AlertSeverity.Warning
		};
		
		/// <summary>
		/// Eight tokens; {outputWatts} sits directly before a literal W, so 750 renders as "750W".
		/// </summary>
		public static readonly AlertType PowerSupply = new AlertType
		{
			AlertTypeId = 25L,
			Name = "Power Supply",
			Category = AlertType.Categories.Server,
			Description = "A power supply has failed, is missing, or has lost input power.",
			Text = "The {outputWatts}W power supply in bay {bay} reported status {status} :: Status Message: {message} - Manufacturer: {manufacturer} - Model: {model} - Serial: {serial} - Part Number: {partNumber}",
			Severity = AlertSeverity.Error
		};
		
		/// <summary>
		/// IDs 26 to 31 form three pairs in the VMS Health category: each recovery type is
		/// Informational and each loss type is Error.
		/// </summary>
		public static readonly AlertType VmsMonitoringOnline = new AlertType
		{
			AlertTypeId = 26L,
			Name = "VMS Monitoring Online",
			Category = AlertType.Categories.Vms,
			Description = "VMS Monitoring is online.",
			Text = "VMS Monitoring has been restored :: Server: {hostname} / {serverUri} - Type: {vmsServiceType}",
			Severity = AlertSeverity.Informational
		};
		
		public static readonly AlertType VmsMonitoringOffline = new AlertType
		{
			AlertTypeId = 27L,
			Name = "VMS Monitoring Offline",
			Category = AlertType.Categories.Vms,
			Description = "VMS Monitoring is offline.",
			Text = "VMS Monitoring has stopped :: Server: {hostname} / {serverUri} - Type: {vmsServiceType} - Status: {status} - Status Message: {statusMessage}",
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType VmsServiceOnline = new AlertType
		{
			AlertTypeId = 28L,
			Name = "VMS Service Online",
			Category = AlertType.Categories.Vms,
			Description = "VMS Service is online.",
			Text = "VMS Service was restored :: Server: {hostname} / {serverAddress}",
			Severity = AlertSeverity.Informational
		};
		
		public static readonly AlertType VmsServiceOffline = new AlertType
		{
			AlertTypeId = 29L,
			Name = "VMS Service Offline",
			Category = AlertType.Categories.Vms,
			Description = "VMS Service is offline.",
			Text = "VMS Service is stopped :: Server: {hostname} / {serverAddress} - Status: {status} - Status Message: {statusMessage}",
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType VmsVideoRestored = new AlertType
		{
			AlertTypeId = 30L,
			Name = "VMS Video Restored",
			Category = AlertType.Categories.Vms,
			Description = "The video stream has been restored.",
			Text = "The video stream was restored :: Stream: {streamName} - Camera: {cameraHostname} / {cameraUri}",
			Severity = AlertSeverity.Informational
		};
		
		public static readonly AlertType VmsVideoLoss = new AlertType
		{
			AlertTypeId = 31L,
			Name = "VMS Video Loss",
			Category = AlertType.Categories.Vms,
			Description = "No valid video stream was detected.",
			Text = "No valid video stream was detected :: Stream: {streamName} - Camera: {cameraHostname} / {cameraUri} - Status: {status} - Status Message: {statusMessage}",
			Severity = AlertSeverity.Error
		};
		
		public static readonly AlertType WarrantyExpiration = new AlertType
		{
			AlertTypeId = 32L,
			Name = "Warranty Expiration",
			Category = AlertType.Categories.Expiration,
			Description = "Notifies when the Valrator device warranty is expiring.",
			Text = "The Valrator device warranty {message}! Contact Valrator for more information.",
			Severity = AlertSeverity.Warning
		};
		
		public static readonly AlertType ApplianceDefenseExpiration = new AlertType
		{
			AlertTypeId = 33L,
			Name = "ApplianceDefense Expiration",
			Category = AlertType.Categories.Expiration,
			Description = "Notifies when the Valrator ApplianceDefense license is expiring.",
			Text = "The Valrator ApplianceDefense license {message}! Contact Valrator to renew.",
			Severity = AlertSeverity.Warning
		};

		/// <summary>
		/// The two literals are joined with + into one constant string; the trailing space in the
		/// first keeps the two sentences apart.
		/// </summary>
		public static readonly AlertType PoeOverload = new AlertType
		{
			AlertTypeId = 34L,
			Name = "PoE Overload",
			Category = AlertType.Categories.IoT,
			Description = "When a port has experienced a PoE power overload.",
			Text = "The network device on port {port} of {model}, {serial} with the address of {ipAddress} has experienced a PoE overload. " +
			       "Check its endpoint's power requirements for resolving this event.",
			Severity = AlertSeverity.Warning
		};
		
		/// <summary>
		/// ID 35, currently the highest. It reuses {edModel} and {edIPAddress} from the ID 12
		/// template but takes {edMac} where that one takes {edSerial}. It is Critical yet is not in
		/// GetCriticalAlertTypes.
		/// </summary>
		public static readonly AlertType SnmpDeviceOffline = new AlertType
		{
			AlertTypeId = 35L,
			Name = "Snmp Device Offline",
			Category = AlertType.Categories.OnlineOffline,
			Description = "Notifies when Valrator Monitor cannot communicate with an SNMP device.",
			Text = "Valrator Monitor on {model} ({serial}) cannot communicate with the Snmp device {edModel} ({edMac}) [{edIPAddress}].",
			Severity = AlertSeverity.Critical
		};

		#endregion
		
		/// <summary>
		/// Each read calls GetAllAlertTypes and builds a new list of 35 fresh clones, so two reads
		/// never share objects and changes to one reach neither the other nor the shared instances.
		/// </summary>
		public static List<AlertType> AllAlertTypes
		{
			get { return GetAllAlertTypes();}	
		}

		/// <summary>
		/// Each read builds a new list of eight clones through GetCriticalAlertTypes.
		/// </summary>
		public static List<AlertType> CriticalAlertTypes
		{
			get { return GetCriticalAlertTypes();}	
		}
		
		/// <summary>
		/// Returns the shared static instance itself, not a copy, so setting a property on the
		/// result changes what later lookups, ToString calls and clones see. IDs outside 1 to 35,
		/// such as 0, 36 or a negative value, fall through to null.
		/// </summary>
		public static AlertType GetAlertType(long alertTypeId)
		{
			switch (alertTypeId)
			{
				case 1L: return ServerOffline;
				case 2L: return DiskHealth;
				case 3L: return RaidHealth;
				case 4L: return MalwareProtection;
				case 5L: return UnauthorizedDevice;
				case 6L: return DefaultPassword;
				case 7L: return CommonPassword;
				case 8L: return WhitelistViolation;
				
				case 9L: return CpuTemperature;
				case 10L: return InternalSwitchTraffic;
				case 11L: return InternalSwitchOffline;
				case 12L: return EndpointDefenderOffline;
				case 13L: return LicenseExpiration;
				case 14L: return VideoLoss;
				case 15L: return AudioLoss;
				case 16L: return ExcessiveReconnects;
				case 17L: return MacSpoofing;
				case 18L: return WindowsEvent;
				
				case 19L: return ServerOnline;
				case 20L: return PoeRebootUponLoss;
				case 21L: return ProhibitedPassword;
                case 22L: return DenialOfServiceAttack;
                case 23L: return BruteForceAttack;
				
				case 24L: return SubscriptionExpiration;
				
				case 25L: return PowerSupply;
				case 26L: return VmsMonitoringOnline;
				case 27L: return VmsMonitoringOffline;
				case 28L: return VmsServiceOnline;
				case 29L: return VmsServiceOffline;
				case 30L: return VmsVideoRestored;
				case 31L: return VmsVideoLoss;
				case 32L: return WarrantyExpiration;
				case 33L: return ApplianceDefenseExpiration;
				case 34L: return PoeOverload;
				case 35L: return SnmpDeviceOffline;
			}
			
			// Any unknown ID ends here, so callers must handle a null result.
			return null;
		}

		/// <summary>Gets all alert types as a list</summary>
		public static List<AlertType> GetAllAlertTypes()
		{
			// Entries follow ID order, so the type with ID n sits at index n-1 for as long as new
			// types are appended in that order.
			return new List<AlertType>
			{
				ServerOffline.Clone(),
				DiskHealth.Clone(),
				RaidHealth.Clone(),
				MalwareProtection.Clone(),
				UnauthorizedDevice.Clone(),
				DefaultPassword.Clone(),
				CommonPassword.Clone(),
				WhitelistViolation.Clone(),
				CpuTemperature.Clone(),
				InternalSwitchTraffic.Clone(),
				InternalSwitchOffline.Clone(),
				EndpointDefenderOffline.Clone(),
				LicenseExpiration.Clone(),
				VideoLoss.Clone(),
				AudioLoss.Clone(),
				ExcessiveReconnects.Clone(),
				MacSpoofing.Clone(),
				WindowsEvent.Clone(),
				ServerOnline.Clone(),
				PoeRebootUponLoss.Clone(),
				ProhibitedPassword.Clone(),
                DenialOfServiceAttack.Clone(),
                BruteForceAttack.Clone(),
                SubscriptionExpiration.Clone(),
				PowerSupply.Clone(),
				VmsMonitoringOnline.Clone(),
				VmsMonitoringOffline.Clone(),
				VmsServiceOnline.Clone(),
				VmsServiceOffline.Clone(),
				VmsVideoRestored.Clone(),
				VmsVideoLoss.Clone(),
				WarrantyExpiration.Clone(),
				ApplianceDefenseExpiration.Clone(),
				PoeOverload.Clone(),
				SnmpDeviceOffline.Clone()
			};
		}
		
		/// <summary>Gets critical alert types as a list</summary>
		public static List<AlertType> GetCriticalAlertTypes()
		{
			// A fixed, hand-picked set, not a filter on Severity: it includes
			// InternalSwitchTraffic and WindowsEvent, whose Severity is Error, and leaves out
			// SnmpDeviceOffline, whose Severity is Critical.
			return new List<AlertType>
			{
				ServerOffline.Clone(),
				DiskHealth.Clone(),
				RaidHealth.Clone(),
				CpuTemperature.Clone(),
				InternalSwitchTraffic.Clone(),
				InternalSwitchOffline.Clone(),
				EndpointDefenderOffline.Clone(),
				WindowsEvent.Clone()
			};
		}

		#endregion
		
		#region Windows Event Log Specific

		/// <summary>
		/// Anchored at both ends. It matches a source made of letters, digits, underscores or
		/// hyphens, then a space, a decimal ID in parentheses, a colon and a space, and a non-empty
		/// remainder; "App-1 (41): text" yields id "41". A source containing a space fails the
		/// match.
		/// </summary>
		private static readonly Regex regEventLog = new Regex(@"^(?<name>[\w-]+) \((?<id>\d+)\): (?<message>.+)$");

		/// <summary>Gets the windows event log type for a given event log alert</summary>
		public static string GetEventLogType(Alert alert)
		{
			// The guard runs first, so a null alert, or any alert whose type is not ID 18, returns
			// null before the message is read.
			if (alert == null || alert.AlertTypeId != WindowsEvent.AlertTypeId)
				return null;

			var match = regEventLog.Match(alert.Message);

			var id = match.Groups["id"].Value;
			// Returns null when the message does not fit the pattern, or when the digits overflow
			// an int; 3000000000, for example, exceeds int.MaxValue.
			if (!match.Success || !int.TryParse(id, out int iid))
				return null;

			// Three IDs have fixed labels. Matching is on the parsed number, so "Src (0041): x"
			// still maps to "Unexpected Shutdown".
			switch (iid)
			{
				case 41: return "Unexpected Shutdown";
				case 55: return "Corrupt Filesystem";
				case 1001: return "Blue Screen";
				// Uses the raw id string rather than iid, so leading zeros survive: "Src (007): x"
				// returns "Other (007)".
				default: return $"Other ({id})";
			}
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// For ID 9 this gives "[9][Server] CPU Temperature (Severity: Critical)"; Severity prints
		/// as its enum name.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[{0}][{1}] {2} (Severity: {3})", this.AlertTypeId, this.Category, this.Name, this.Severity);
		}

		/// <summary>
		/// Copies every property. All are strings, a long or an enum, so the copy shares no mutable
		/// state with its source, and editing it leaves the shared static instances unchanged.
		/// </summary>
		public AlertType Clone()
		{
			return new AlertType
			{
				AlertTypeId = this.AlertTypeId,
				Name = this.Name,
				Category = this.Category,
				Description = this.Description,
				Text = this.Text,
				Severity = this.Severity
			};
		}

		/// <summary>
		/// Explicit interface member, so ICloneable callers get the same copy while direct callers
		/// use the typed overload and need no cast.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
	}
}
