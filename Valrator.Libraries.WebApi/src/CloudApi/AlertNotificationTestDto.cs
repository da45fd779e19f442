/*
 * Carries an alert name and a recipient name, both of which must be present and non-null for
 * Newtonsoft.Json to deserialize it, plus Email and Phone, which may be absent.
 */
#region Using Directives

using Newtonsoft.Json;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class AlertNotificationTestDto
    {
        [JsonProperty("alertName")]
        [JsonRequired]
        public string AlertName { get; set; }

        [JsonProperty("recipientName")]
        [JsonRequired]
        public string RecipientName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
