/*
 * Carries task counts for an account. The three counts are JsonRequired, so payloads missing any
 * of them fail to deserialize, while accountId may be absent.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
	public class ManageTaskStat
	{
		#region Properties declaration block
		[JsonProperty("accountId")]
		public long AccountId { get; set; }

		[JsonProperty("totalTasks"), JsonRequired]
		public long TotalTasks { get; set; }

		[JsonProperty("pendingTasks"), JsonRequired]
		public long PendingTasks { get; set; }

		[JsonProperty("completedTasks"), JsonRequired]
		public long CompletedTasks { get; set; }
		#endregion
	}
}
