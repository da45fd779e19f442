/*
 * Carries a monitor agent settings exchange as JSON: the connection URI and credentials, the
 * request and response kinds, an optional message and the MonitorAgentSettings object itself. The
 * same shape serves as both request and reply, with requestType and responseType telling them
 * apart.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Core.Settings;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// JsonRequired means Required.Always in Json.NET, so deserializing fails when connectionUri,
    /// requestType, responseType or monitorAgentSettings is missing or null; the nullable enum
    /// types do not relax that.
    /// </summary>
    [JsonObject]
    public class AgentSettingsConfigureDto
    {
        /// <summary>
        /// CloudApiClient.ApiUri.AbsoluteUri
        /// </summary>
        [JsonProperty("connectionUri"), JsonRequired]
        public string ConnectioniUri { get; set; }

        /// <summary>
        /// CloudApiClient.Username
        /// </summary>
        [JsonProperty("connectionUsername")]
        public string ConnectionUsername { get; set; }

        /// <summary>
        /// CloudApiClient.Password
        /// </summary>
        [JsonProperty("connectionPassword")]
        public string ConnectionPassword { get; set; }


        /// <summary>
        /// AgentSettingsConfigureRequestType
        /// </summary>
        [JsonProperty("requestType"), JsonRequired]
        public AgentSettingsConfigureRequestType? RequestType { get; set; }

        /// <summary>
        /// AgentSettingsConfigureResponseType
        /// </summary>
        [JsonProperty("responseType"), JsonRequired]
        public AgentSettingsConfigureResponseType? ResponseType { get; set; }

        /// <summary>
        /// Optional message for response type scenario
        /// </summary>
        [JsonProperty("responseMessage")]
        public string Message { get; set; }

        /// <summary>
        /// A payload without monitorAgentSettings is rejected even when only a response message is
        /// sent.
        /// </summary>
        [JsonProperty("monitorAgentSettings"), JsonRequired]
        public MonitorAgentSettings Settings { get; set; }
    }
}
