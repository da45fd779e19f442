/*
 * Describes one memory component reported for a unit: id, key, name, status, capacity, quantity
 * and timestamps, serialized through Newtonsoft attributes. Clone makes a member-by-member copy
 * through an object initializer.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class Memory : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("memoryId"), JsonRequired]
		public long MemoryId { get; set; }

		/// <summary>
		/// JsonRequired makes deserialization fail when this key is missing or null, and the same
		/// holds for every other required member.
		/// </summary>
		[JsonProperty("memoryKey"), JsonRequired]
		public string MemoryKey { get; set; }

		[JsonProperty("unitId"), JsonRequired]
		public long UnitId { get; set; }

		[JsonProperty("name"), JsonRequired]
		public string Name { get; set; }

		[JsonProperty("status"), JsonRequired]
		public MemoryStatus Status { get; set; }

		/// <summary>
		/// NullValueHandling.Include writes an explicit "statusMessage": null when unset, instead
		/// of leaving the key out.
		/// </summary>
		[JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
		public string StatusMessage { get; set; }

		[JsonProperty("capacity"), JsonRequired]
		public long Capacity { get; set; }

		[JsonProperty("quantity"), JsonRequired]
		public int Quantity { get; set; }

		/// <summary>
		/// NullValueHandling.Ignore leaves both timestamp keys out of the output when they are
		/// null.
		/// </summary>
		[JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTimestamp { get; set; }

		[JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTimestamp { get; set; }
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Example: id 12, unit 3, key "DIMM0", name "Bank A" gives "(12) [3/DIMM0] Bank A".
			return String.Format("({0}) [{1}/{2}] {3}", MemoryId, UnitId, MemoryKey, Name);
		}

		public Memory Clone()
		{
			return new Memory()
			{
				MemoryId = MemoryId,
				MemoryKey = MemoryKey,
				UnitId = UnitId,
				Name = Name,
				Status = Status,
				StatusMessage = StatusMessage,
				Capacity = Capacity,
				Quantity = Quantity,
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
