/*
 * One zone entry inside DeviceData.Zones, with a required zone_id and zone_name and an optional
 * zone_update_type. Unlike DeviceData.UpdateType, ZoneUpdateType is nullable and carries no
 * StringEnumConverter attribute of its own, so an absent key reads as null.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class Zone
	{
		private string zoneId;

		private string zoneName;

		private ZoneUpdateType? zoneUpdateType;

		[JsonProperty("zone_id")]
		[JsonRequired]
		public string ZoneId
		{
			get
			{
				return this.zoneId;
			}
			set
			{
				this.zoneId = value;
			}
		}

		[JsonProperty("zone_name")]
		[JsonRequired]
		public string ZoneName
		{
			get
			{
				return this.zoneName;
			}
			set
			{
				this.zoneName = value;
			}
		}

		[JsonProperty("zone_update_type", NullValueHandling = NullValueHandling.Ignore)]
		public ZoneUpdateType? ZoneUpdateType
		{
			get
			{
				return this.zoneUpdateType;
			}
			set
			{
				this.zoneUpdateType = value;
			}
		}
	}
}
