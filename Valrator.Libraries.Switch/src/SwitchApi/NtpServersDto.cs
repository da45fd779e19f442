/*
 * NTP server list for the admin settings route. A null list makes serialization throw, while an
 * empty one is sent as [].
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class NtpServersDto
    {
        private List<string> ntpServers;

        [JsonProperty("ntpServers")]
        [JsonRequired]
        public List<string> NtpServers
        {
            get => ntpServers;
            set => ntpServers = value;
        }
    }
}
