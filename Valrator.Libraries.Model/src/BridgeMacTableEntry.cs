/*
 * Holds one row of a bridge MAC table: an interface index, an optional VLAN, an fdb status code
 * and address, and a vendor string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Valrator.Libraries.Model
{
    public class BridgeMacTableEntry : ICloneable
	{
		#region Properties
		
		[JsonProperty("ifIndex")]
		public int IfIndex { get; set; }

		[JsonProperty("vlanId")]
		public int? VlanId { get; set; }

		[JsonProperty("fdbStatus")]
		public int FdbStatus { get; set; }

		[JsonProperty("fdbAddress")]
		public string FdbAddress { get; set; }
		
		[JsonProperty("vendor")]
		public string Vendor { get; set; }
		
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
