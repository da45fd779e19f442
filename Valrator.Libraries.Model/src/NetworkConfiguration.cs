/*
 * Holds an IP setup for one adapter: an enable flag, address type, address, mask, gateway and two
 * DNS servers. No member is JsonRequired, so JSON with any subset of keys deserializes.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class NetworkConfiguration : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("enabled")]
		public bool Enabled { get; set; }

		/// <summary>
		/// Addresses below are plain strings, and this class applies no format checks to them.
		/// </summary>
		[JsonProperty("ipType")]
		public NetworkConfigurationType IPType { get; set; }

		[JsonProperty("ipAddress")]
		public string IPAddress { get; set; }

		[JsonProperty("subnetMask")]
		public string SubnetMask { get; set; }

		[JsonProperty("gateway")]
		public string Gateway { get; set; }

		[JsonProperty("dns1")]
		public string DNS1 { get; set; }

		[JsonProperty("dns2")]
		public string DNS2 { get; set; }

		[JsonProperty("adapterName")]
		public string AdapterName { get; set; }
		#endregion

		#region Public methods
		/// <summary>
		/// The method is virtual, but this body always builds the base type. An override in a
		/// subclass must copy any members it adds.
		/// </summary>
		public virtual NetworkConfiguration Clone()
		{
			return new NetworkConfiguration()
			{
				Name = Name,
				Enabled = Enabled,
				IPType = IPType,
				IPAddress = IPAddress,
				SubnetMask = SubnetMask,
				Gateway = Gateway,
				DNS1 = DNS1,
				DNS2 = DNS2,
				AdapterName = AdapterName,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
