/*
 * Maps a JSON resource snapshot onto typed fields: the two status values as ints, and bandwidth
 * and PoE as doubles, so integer or fractional JSON numbers both fit the latter.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class Resources
    {
        [Newtonsoft.Json.JsonProperty("aclStatus")]
        public int AclStatus { get => aclStatus; set => aclStatus = value; }
        [Newtonsoft.Json.JsonProperty("bandwidth")]
        public double Bandwidth { get => bandwidth; set => bandwidth = value; }
        [Newtonsoft.Json.JsonProperty("poe")]
        public double PoE { get => poe; set => poe = value; }
        [Newtonsoft.Json.JsonProperty("poeStatus")]
        public int PoEStatus { get => poeStatus; set => poeStatus = value; }
        /// <summary>
        /// Keys absent from the payload leave these fields at zero, the same as a reported zero.
        /// </summary>
        private int aclStatus;
        private double bandwidth;
        private double poe;
        private int poeStatus;
    }
}
