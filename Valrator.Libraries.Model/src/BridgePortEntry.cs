/*
 * Holds one interface's state, keyed by IfIndex: type, description, speed, admin and operational
 * status, raw in and out octet counters, and receive and transmit rates. The nullable members may
 * be absent in the JSON and stay null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Valrator.Libraries.Model
{
	[JsonObject]
    public class BridgePortEntry : ICloneable
	{
		#region Properties
		
		[JsonProperty("ifType")]
		public int IfType { get; set; }

		[JsonProperty("ifDescr")]
		public string IfDescription { get; set; }
		
		/// <summary>
		/// IfSpeed and the octet counters are uint, so each holds values from 0 to 4,294,967,295.
		/// </summary>
		[JsonProperty("ifSpeed")]
		public uint IfSpeed { get; set; }

		[JsonProperty("ifIndex")]
		public int IfIndex { get; set; }

		[JsonProperty("ifInOctets")]
		public uint? IfInOctets { get; set; }

		[JsonProperty("ifOutOctets")]
		public uint? IfOutOctets { get; set; }

		[JsonProperty("receiveRate")]
		public double? ReceiveRate { get; set; }

		[JsonProperty("transmitRate")]
		public double? TransmitRate { get; set; }

		[JsonProperty("ifAdminStatus")]
		public int? IfAdminStatus { get; set; }

		[JsonProperty("ifOperStatus")]
		public int? IfOperStatus { get; set; }
		
		#endregion

		#region Methods

		/// <summary>
		/// A member-wise copy is independent here because every member is a value type or an
		/// immutable string.
		/// </summary>
		public object Clone() => MemberwiseClone();

		#endregion
    }
}
