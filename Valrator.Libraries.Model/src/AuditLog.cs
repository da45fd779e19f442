/*
 * Records one audit entry: the account, an optional user and unit (by ID and optionally as loaded
 * objects), a message and a timestamp. AuditLogId, AccountId and Message carry JsonRequired, so
 * deserialization fails when any of them is missing. Clone copies the scalars and clones any
 * non-null User and Unit.
 */
using System;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
	[JsonObject]
    public class AuditLog : ICloneable
	{
		#region Properties

		[JsonProperty("auditLogId"), JsonRequired]
		public long AuditLogId { get; set; }
		
		[JsonProperty("accountId"), JsonRequired]
		public long AccountId { get; set; }

		[JsonProperty("userId")]
		public long? UserId { get; set; }

		[JsonProperty("unitId")]
		public long? UnitId { get; set; }

		[JsonProperty("message"), JsonRequired]
		public string Message { get; set; }

		[JsonProperty("timestamp")]
		public DateTime? Timestamp { get; set; }

		
		//User
		[JsonProperty("user")]
		public User User { get; set; }

		//Unit
		[JsonProperty("unit")]
		public Unit Unit { get; set; }
		
		#endregion
		
		#region Methods

		public override string ToString()
		{
			// Nulls print as empty text: AuditLogId 7, UserId 3, no unit, no timestamp and Message
			// "x" give "(7) [3/]  -- x".
			return string.Format("({0}) [{1}/{2}] {3} -- {4}", this.AuditLogId, this.UserId, this.UnitId, this.Timestamp, this.Message);
		}

		public virtual AuditLog Clone()
		{
			return new AuditLog
			{
				AuditLogId = this.AuditLogId,
				AccountId = this.AccountId,
				UserId = this.UserId,
				UnitId = this.UnitId,
				Message = this.Message,
				Timestamp = this.Timestamp,
				User = this.User?.Clone(),
				Unit = this.Unit?.Clone()
			};
		}

		/// <summary>
		/// Delegates to the virtual Clone, so an override in a derived class is also used through
		/// ICloneable.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
	}
}
