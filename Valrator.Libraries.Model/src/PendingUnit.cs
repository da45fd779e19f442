/*
 * Records a unit key paired with a source account id and a target account id, plus a completion
 * flag and an optional processed time. Every member except ProcessedTimestamp is JsonRequired.
 * Clone copies each member into a new instance.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class PendingUnit : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("pendingUnitId"), JsonRequired]
		public long PendingUnitId { get; set; }

		[JsonProperty("unitKey"), JsonRequired]
		public string UnitKey { get; set; }

		[JsonProperty("sourceAccountId"), JsonRequired]
		public long SourceAccountId { get; set; }

		[JsonProperty("targetAccountId"), JsonRequired]
		public long TargetAccountId { get; set; }

		[JsonProperty("isComplete"), JsonRequired]
		public bool IsComplete { get; set; }

		/// <summary>
		/// Neither required nor non-nullable, so JSON may omit it. Nothing in this class ties its
		/// value to IsComplete.
		/// </summary>
		[JsonProperty("processedTimestamp")]
		public DateTime? ProcessedTimestamp { get; set; }
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Example: id 7, key "ABC", accounts 10 and 20 give "(7) [ABC] [10 => 20]".
			return String.Format("({0}) [{1}] [{2} => {3}]", PendingUnitId, UnitKey, SourceAccountId, TargetAccountId);
		}

		public PendingUnit Clone()
		{
			return new PendingUnit()
			{
				PendingUnitId = PendingUnitId,
				UnitKey = UnitKey,
				SourceAccountId = SourceAccountId,
				TargetAccountId = TargetAccountId,
				IsComplete = IsComplete,
				ProcessedTimestamp = ProcessedTimestamp,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
