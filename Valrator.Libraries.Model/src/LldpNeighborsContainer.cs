using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// Wraps the switch's "diagnostics/lldpNeighbors" reply under "lldpNeighbors".
    /// </summary>
    [JsonObject]
    public class LldpNeighborsContainer
    {
        [JsonProperty("lldpNeighbors")]
        public List<LldpNeighborsTableEntry> LldpNeighbors { get; set; }
    }
}
