/*
 * Request body pairing an account id with a map from long keys to lists of long ids. Newtonsoft
 * writes the dictionary keys as JSON property-name strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class ManageTaskExportRequest
	{
		[JsonProperty("accountId")]
		public long AccountId { get; set; }

		[JsonProperty("taskInstanceGroups")]
		public Dictionary<long, List<long>> TaskInstanceGroups { get; set; }
	}
}
