/*
 * Holds one alert count for a combination of account, location, unit, start date, alert type and
 * status, any of which may be null. NullValueHandling.Include makes Newtonsoft.Json write each
 * null key as JSON null rather than omit it, so every object carries all seven keys.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Valrator.Libraries.Model
{
	[JsonObject]
    public class AlertTotals
	{
		#region Properties

		[JsonProperty("accountId", NullValueHandling = NullValueHandling.Include)]
		public long? AccountId { get; set; }
		
		[JsonProperty("locationId", NullValueHandling = NullValueHandling.Include)]
		public long? LocationId { get; set; }

		[JsonProperty("unitId", NullValueHandling = NullValueHandling.Include)]
		public long? UnitId { get; set; }

		[JsonProperty("startDate", NullValueHandling = NullValueHandling.Include)]
		public DateTime? StartDate { get; set; }
        
		[JsonProperty("alertTypeId", NullValueHandling = NullValueHandling.Include)]
		public long? AlertTypeId { get; set; }

		[JsonProperty("status", NullValueHandling = NullValueHandling.Include)]
		public AlertStatus? Status { get; set; }

		/// <summary>
		/// Count is not nullable, so it defaults to 0 when the key is absent on deserialization.
		/// </summary>
		[JsonProperty("count", NullValueHandling = NullValueHandling.Include)]
		public int Count { get; set; }
		
		#endregion
	}
}
