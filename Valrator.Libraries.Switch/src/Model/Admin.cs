/*
 * Groups five nested settings sections of a JSON document, license, security, settings, system and
 * register, each bound by its JsonProperty key. The class only holds these sections and applies no
 * checks to them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Admin
    {
        /// <summary>
        /// Any section whose key is absent from the JSON is left null after deserialization. Under
        /// default serializer settings, a null section is written back as null.
        /// </summary>
        private License license;

        [JsonProperty("license")]
        public License License
        {
            get { return license; }
            set { license = value; }
        }

        private Security security;

        [JsonProperty("security")]
        public Security Security
        {
            get { return security; }
            set { security = value; }
        }

        private Settings settings;

        [JsonProperty("settings")]
        public Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private System system;

        [JsonProperty("system")]
        public System System
        {
            get { return system; }
            set { system = value; }
        }

        private Register register;

        [JsonProperty("register")]
        public Register Register
        {
            get { return register; }
            set { register = value; }
        }
    }

}
