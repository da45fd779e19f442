/*
 * Carries camera defense settings read from or sent as JSON: a switch for credential checks, a
 * violation count, the ports and uplinks it covers, port groups by direction, and a nested set of
 * per-rule flags in CameraDefenseRules.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class CameraDefense
    {
        /// <summary>
        /// Defaults to false when the key is missing, so an absent value reads the same as an
        /// explicit off.
        /// </summary>
        private bool enableCameraCredentialChecks;

        [JsonProperty("enableCameraCredentialChecks")]
        public bool EnableCameraCredentialChecks
        {
            get { return enableCameraCredentialChecks; }
            set { enableCameraCredentialChecks = value; }
        }

        /// <summary>
        /// Plain int that is 0 when the key is absent. A number beyond int range makes Json.NET
        /// throw during deserialization.
        /// </summary>
        private int violationCount;

        [JsonProperty("violationCount")]
        public int ViolationCount
        {
            get { return violationCount; }
            set { violationCount = value; }
        }

        private List<Port> ports;

        [JsonProperty("ports")]
        public List<Port> Ports
        {
            get { return ports; }
            set { ports = value; }
        }

        /// <summary>
        /// Uses the same Port type as Ports, so ports and uplinks differ only by the JSON key they
        /// came from.
        /// </summary>
        private List<Port> uplinks;

        [JsonProperty("uplinks")]
        public List<Port> Uplinks
        {
            get { return uplinks; }
            set { uplinks = value; }
        }

        /// <summary>
        /// The to and from group lists are separate keys, and each is null when its key is missing.
        /// None of the lists are merged or checked against the others here.
        /// </summary>
        private List<PortGroup> toPortGroups;

        [JsonProperty("toPortGroups")]
        public List<PortGroup> ToPortGroups
        {
            get { return toPortGroups; }
            set { toPortGroups = value; }
        }

        private List<PortGroup> fromPortGroups;

        [JsonProperty("fromPortGroups")]
        public List<PortGroup> FromPortGroups
        {
            get { return fromPortGroups; }
            set { fromPortGroups = value; }
        }

        private List<PortGroup> fromUplinkGroups;

        [JsonProperty("fromUplinkGroups")]
        public List<PortGroup> FromUplinkGroups
        {
            get { return fromUplinkGroups; }
            set { fromUplinkGroups = value; }
        }

        /// <summary>
        /// Null when the JSON has no "rules" object, in which case none of the individual rule
        /// flags exist.
        /// </summary>
        private CameraDefenseRules rules;

        [JsonProperty("rules")]
        public CameraDefenseRules Rules
        {
            get { return rules; }
            set { rules = value; }
        }


    }

}
