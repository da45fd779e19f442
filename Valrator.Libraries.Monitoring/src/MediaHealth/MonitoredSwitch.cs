using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// A switch whose MediaWatcher this unit reads, by MAC, and whether its MediaWatcher is on.
    /// </summary>
    [JsonObject]
    public class MonitoredSwitch
    {
        [JsonConverter(typeof(MacConverter))]
        [JsonProperty("mac")]
        public PhysicalAddress Mac { get; set; }

        [JsonProperty("enableMediaWatcher")]
        public bool EnableMediaWatcher { get; set; }
    }
}
