/*
 * Names five camera defense rules, each mapped from its own JSON key to a CameraDefenseRule with
 * the same enabled, warning and alert flags. The rules differ only in which property holds them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class CameraDefenseRules
    {
        /// <summary>
        /// A rule whose key is absent stays null rather than becoming a default CameraDefenseRule.
        /// Reading DeviceBinding.Enabled on such input throws a NullReferenceException.
        /// </summary>
        private CameraDefenseRule deviceBinding;

        [JsonProperty("deviceBinding")]
        public CameraDefenseRule DeviceBinding
        {
            get { return deviceBinding; }
            set { deviceBinding = value; }
        }

        private CameraDefenseRule deviceGroups;

        [JsonProperty("deviceGroups")]
        public CameraDefenseRule DeviceGroups
        {
            get { return deviceGroups; }
            set { deviceGroups = value; }
        }

        private CameraDefenseRule firewall;

        [JsonProperty("firewall")]
        public CameraDefenseRule Firewall
        {
            get { return firewall; }
            set { firewall = value; }
        }

        private CameraDefenseRule whitelist;

        [JsonProperty("whitelist")]
        public CameraDefenseRule Whitelist
        {
            get { return whitelist; }
            set { whitelist = value; }
        }

        /// <summary>
        /// Serialized under the key "passwordProtection", which JsonProperty fixes regardless of
        /// the C# property name.
        /// </summary>
        private CameraDefenseRule passwordProtection;

        [JsonProperty("passwordProtection")]
        public CameraDefenseRule PasswordProtection
        {
            get { return passwordProtection; }
            set { passwordProtection = value; }
        }


    }

}
