/*
 * Maps one discovered device to and from JSON, with every identifying string and both registration
 * flags marked Required.Always, so deserializing throws a JsonSerializationException when any of
 * them is absent or null, and serializing throws when one of the strings is null. Only the
 * registration owner and timestamp are optional.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
	[JsonObject]
	public class DiscoveredDeviceDto
	{
		private string name;
		private string location;
		private string model;
		private string serial;
		private string fwVersion;
		private string macAddress;
		private string ipAddress;
		private bool registered;
		private string registeredTo;
		private bool registeredToMe;
		/// <summary>
		/// Stays at default(DateTime), that is DateTime.MinValue, when the JSON has no timestamp or
		/// a null one.
		/// </summary>
		private DateTime registeredTimestamp;

		[JsonProperty("name", Required = Required.Always)]
		public string Name { get { return name; } set { name = value; } }

		[JsonProperty("location", Required = Required.Always)]
		public string Location { get { return location; } set { location = value; } }

		[JsonProperty("model", Required = Required.Always)]
		public string Model { get { return model; } set { model = value; } }

		[JsonProperty("serial", Required = Required.Always)]
		public string Serial { get { return serial; } set { serial = value; } }

		[JsonProperty("firmwareVersion", Required = Required.Always)]
		public string FirmwareVersion { get { return fwVersion; } set { fwVersion = value; } }

		[JsonProperty("mac", Required = Required.Always)]
		public string MacAddress { get { return macAddress; } set { macAddress = value; } }

		[JsonProperty("ip", Required = Required.Always)]
		public string IPAddress { get { return ipAddress; } set { ipAddress = value; } }

		[JsonProperty("registered", Required = Required.Always)]
		public bool Registered { get { return registered; } set { registered = value; } }

		/// <summary>
		/// Left out of the written JSON when null.
		/// </summary>
		[JsonProperty("registeredTo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string RegisteredTo { get { return registeredTo; } set { registeredTo = value; } }

		[JsonProperty("registeredToMe", Required = Required.Always)]
		public bool RegisteredToMe { get { return registeredToMe; } set { registeredToMe = value; } }

		/// <summary>
		/// NullValueHandling.Ignore never omits this on write because DateTime cannot be null, so
		/// an unregistered device is sent with DateTime.MinValue.
		/// </summary>
		[JsonProperty("registeredTimestamp", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTime RegisteredTimestamp { get { return registeredTimestamp; } set { registeredTimestamp = value; } }
	}
}
