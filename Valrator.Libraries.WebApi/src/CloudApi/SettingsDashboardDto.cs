/*
 * Two 32-bit counts, for accounts and devices, sent as one JSON object.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class SettingsDashboardDto
	{
		[JsonProperty("accounts")]
		public Int32 Accounts { get; set; }

		[JsonProperty("devices")]
		public Int32 Devices { get; set; }
	}
}
