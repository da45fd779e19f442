using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	/// <summary>
	/// Only the new password is required; the existing one may be omitted.
	/// </summary>
	[JsonObject]
	public class SetPasswordDto
	{
		/// <summary>
		/// New Password
		/// </summary>
		[JsonProperty("new")]
		[JsonRequired]
		public string New { get; set; }

		/// <summary>
		/// Existing Password
		/// </summary>
		[JsonProperty("existing")]
		public string Existing { get; set; }

		/// <summary>
		/// Whether or not the user must change their password the first time they login
		/// </summary>
		[JsonProperty("mustChange")]
		public bool MustChange { get; set; }
	}
}
