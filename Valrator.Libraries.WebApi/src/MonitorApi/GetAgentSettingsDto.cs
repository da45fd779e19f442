using Newtonsoft.Json;
using Valrator.Libraries.Core.Settings;
using System;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// Agent settings plus ping and registration data. The constructor copies from an existing
    /// settings object through the base.
    /// </summary>
    [JsonObject]
    public class GetAgentSettingsDto : MonitorAgentSettings
    {
        public GetAgentSettingsDto(MonitorAgentSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// AllowNull means the key must be present, and the nullable type allows an explicit
        /// null.
        /// </summary>
        [JsonProperty("pingTimestamp", Required = Required.AllowNull)]
        public DateTime? PingTimestamp { get; set; }

        [JsonProperty("registrationTargetUri", Required = Required.Always)]
        public string RegistrationTargetUri { get; set; }
    }
}
