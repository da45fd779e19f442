/*
 * Maps one discovered network device, with its neighbor list, root OID and uptime, to and from
 * JSON. Name, location, model, firmware, MAC, IPv4 and both registration flags must be present and
 * non-null, or Json.NET throws a JsonSerializationException. Neighbors, root OID, owner, the
 * timestamps and uptime are optional.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
	[JsonObject]
	public class DiscoveredSnmpDeviceDto
	{
		private string name;
		private string location;
		private string model;
		private string fwVersion;
		private string macAddress;
		private string ipAddress;
		private string ipv6Address;
		/// <summary>
		/// Neighbors has no Required or null setting, so it may be absent on input and is written
		/// as JSON null when unset.
		/// </summary>
		private string[] neighbors;
		private bool registered;
		private string registeredTo;
		private bool registeredToMe;
		private DateTime registeredTimestamp;
		/// <summary>
		/// Both DateTime fields and discoveredAt are value types, so a missing or null key leaves
		/// them at their default rather than null.
		/// </summary>
		private DateTime refreshTimestamp;
		private DateTimeOffset discoveredAt;

		[JsonProperty("name", Required = Required.Always)]
		public string Name { get { return name; } set { name = value; } }

		[JsonProperty("location", Required = Required.Always)]
		public string Location { get { return location; } set { location = value; } }

		[JsonProperty("model", Required = Required.Always)]
		public string Model { get { return model; } set { model = value; } }

		[JsonProperty("firmwareVersion", Required = Required.Always)]
		public string FirmwareVersion { get { return fwVersion; } set { fwVersion = value; } }

		[JsonProperty("mac", Required = Required.Always)]
		public string MacAddress { get { return macAddress; } set { macAddress = value; } }

		[JsonProperty("neighbors")]
		public string[] Neighbors { get { return neighbors; } set { neighbors = value; } }

		[JsonProperty("ip", Required = Required.Always)]
		public string IPAddress { get { return ipAddress; } set { ipAddress = value; } }

		/// <summary>
		/// Required but may be JSON null, because AllowNull only demands that the key is present.
		/// </summary>
		[JsonProperty("ipv6", Required = Required.AllowNull)]
		public string IPV6Address { get { return ipv6Address; } set { ipv6Address = value; } }

		/// <summary>
		/// An auto-property with no backing field; omitted from output when null.
		/// </summary>
		[JsonProperty("rootOid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string RootOid { get; set; }

		[JsonProperty("registered", Required = Required.Always)]
		public bool Registered { get { return registered; } set { registered = value; } }

		[JsonProperty("registeredTo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string RegisteredTo { get { return registeredTo; } set { registeredTo = value; } }

		[JsonProperty("registeredToMe", Required = Required.Always)]
		public bool RegisteredToMe { get { return registeredToMe; } set { registeredToMe = value; } }

		[JsonProperty("registeredTimestamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTime RegisteredTimestamp { get { return registeredTimestamp; } set { registeredTimestamp = value; } }

		/// <summary>
		/// Always written, even when never set, because NullValueHandling.Ignore has no effect on a
		/// non-nullable DateTime; an unset value goes out as DateTime.MinValue.
		/// </summary>
		[JsonProperty("refreshTimestamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTime RefreshTimestamp { get { return refreshTimestamp; } set { refreshTimestamp = value; } }

		[JsonProperty("discoveredAt", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTimeOffset DiscoveredAt { get { return discoveredAt; } set { discoveredAt = value; } }

		/// <summary>
		/// Nullable, so unlike the timestamps it is omitted from the output when unknown.
		/// </summary>
		[JsonProperty("uptime", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public TimeSpan? Uptime { get; set; }
	}
}
