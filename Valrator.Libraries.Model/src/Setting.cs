/*
 * Setting is a required name/value string pair for JSON, with a copy method and a readable label.
 */
using System;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class Setting : ICloneable
    {
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("value"), JsonRequired]
        public string Value { get; set; }


        public override string ToString()
        {
            // Worked example: Name "mode" and Value "fast" give "mode :: fast".
            return Name + " :: " + Value;
        }

        public Setting Clone()
        {
            return new Setting {
                Name = Name,
                Value = Value
            };
        }

        object ICloneable.Clone() => Clone();
    }
}
