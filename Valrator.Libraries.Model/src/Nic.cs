/*
 * Describes one network adapter reported for a unit: identity, status, link state and speed,
 * addressing, configuration type and timestamps. Identity, status, the connected flag and the
 * adapter name are JsonRequired, while the addressing fields are optional and may stay null.
 * ToString gives a short label, and Clone copies every member into a new instance.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class Nic : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("nicId"), JsonRequired]
		public long NicId { get; set; }

		[JsonProperty("nicKey"), JsonRequired]
		public string NicKey { get; set; }

		[JsonProperty("unitId"), JsonRequired]
		public long UnitId { get; set; }

		[JsonProperty("name"), JsonRequired]
		public string Name { get; set; }

		[JsonProperty("status"), JsonRequired]
		public NicStatus Status { get; set; }

		/// <summary>
		/// Include keeps a null message in the output as an explicit null.
		/// </summary>
		[JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
		public string StatusMessage { get; set; }

		[JsonProperty("connected"), JsonRequired]
		public bool Connected { get; set; }

		[JsonProperty("adapterName"), JsonRequired]
		public string AdapterName { get; set; }

		[JsonProperty("connectionName")]
		public string ConnectionName { get; set; }

		/// <summary>
		/// Nullable, so an unreported speed stays distinct from 0.
		/// </summary>
		[JsonProperty("speed")]
		public long? Speed { get; set; }

		[JsonProperty("macAddress")]
		public string MacAddress { get; set; }

		[JsonProperty("ipAddress")]
		public string IPAddress { get; set; }

		[JsonProperty("subnetMask")]
		public string SubnetMask { get; set; }

		[JsonProperty("gateway")]
		public string Gateway { get; set; }

		[JsonProperty("dnsServer")]
		public string DnsServer { get; set; }

		/// <summary>
		/// The property shares its name with its enum type, and C# resolves each use by context.
		/// Null means no type was given.
		/// </summary>
		[JsonProperty("networkConfigurationType")]
		public NetworkConfigurationType? NetworkConfigurationType { get; set; }

		/// <summary>
		/// Both timestamps are left out of the JSON output when null.
		/// </summary>
		[JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTimestamp { get; set; }

		[JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTimestamp { get; set; }
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Example: id 5, unit 3, key "eth0", name "LAN" gives "(5) [3/eth0] LAN".
			return String.Format("({0}) [{1}/{2}] {3}", NicId, UnitId, NicKey, Name);
		}

		public Nic Clone()
		{
			// Every member is a string, a value type or a nullable value type, so the copy shares
			// no mutable state with its source.
			return new Nic()
			{
				NicId = NicId,
				NicKey = NicKey,
				UnitId = UnitId,
				Name = Name,
				Status = Status,
				StatusMessage = StatusMessage,
				Connected = Connected,
				AdapterName = AdapterName,
				ConnectionName = ConnectionName,
				Speed = Speed,
				MacAddress = MacAddress,
				IPAddress = IPAddress,
				SubnetMask = SubnetMask,
				Gateway = Gateway,
				DnsServer = DnsServer,
				NetworkConfigurationType = NetworkConfigurationType,
				CreateTimestamp = CreateTimestamp,
				UpdateTimestamp = UpdateTimestamp,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
