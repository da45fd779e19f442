/*
 * Holds the three boolean flags reported for one camera defense rule. CameraDefenseRules reuses
 * this shape for each of its named rules.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class CameraDefenseRule
    {
        /// <summary>
        /// All three flags default to false when their keys are missing, so an empty rule body
        /// reads as disabled, with no warning and no alerts.
        /// </summary>
        private bool enabled;

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private bool warning;

        [JsonProperty("warning")]
        public bool Warning
        {
            get { return warning; }
            set { warning = value; }
        }

        private bool hasAlerts;

        [JsonProperty("hasAlerts")]
        public bool HasAlerts
        {
            get { return hasAlerts; }
            set { hasAlerts = value; }
        }


    }

}
