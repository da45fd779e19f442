/*
 * Extends a recording server with display fields taken from its account, its unit, the unit's
 * location and a VMS service, any of which may be null. Clone builds through the same constructor
 * with all three sources null and then copies the stored display values over.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class RecordingServerDto : RecordingServer
	{
		[JsonProperty("accountName")]
		public string AccountName { get; set; }

		[JsonProperty("accountSubscriptionStatus")]
		public AccountSubscriptionStatus? AccountSubscriptionStatus { get; set; }

		[JsonProperty("unitId")]
		public long UnitId { get; set; }

		[JsonProperty("unitName")]
		public string UnitName { get; set; }

		[JsonProperty("locationName")]
		public string LocationName { get; set; }

		[JsonProperty("vmsServiceName")]
		public string VmsServiceName { get; set; }

		[JsonProperty("vmsHostname")]
		public string VmsHostname { get; set; }

		public RecordingServerDto()
		{
		}

		public RecordingServerDto(RecordingServer recordingServer, Account account, Unit unit, VmsService vmsService)
			: base(recordingServer)
		{
			if (recordingServer is null) throw new ArgumentNullException(nameof(recordingServer));

			AccountName = account?.Name;
			AccountSubscriptionStatus = account?.Subscription?.Status;
			// A missing unit gives UnitId 0 and null unit and location names. A missing account or
			// subscription gives a null subscription status.
			UnitId = unit?.UnitId ?? 0;
			UnitName = unit?.Name;
			LocationName = unit?.Location?.Name;
			VmsServiceName = vmsService?.Name;
			VmsHostname = vmsService?.Hostname;
		}

		public override RecordingServer Clone()
		{
			var rs = new RecordingServerDto(this, null, null, null)
			{
				AccountName = this.AccountName,
				AccountSubscriptionStatus = this.AccountSubscriptionStatus,
				UnitId = this.UnitId,
				UnitName = this.UnitName,
				LocationName = this.LocationName,
				VmsServiceName = this.VmsServiceName,
				VmsHostname = this.VmsHostname,
			};

			return rs;
		}
	}
}
