using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A label an account puts on its units; alert profiles match units by their tags.
    /// </summary>
    [JsonObject]
    public class Tag : ICloneable
    {
        [JsonProperty("tagId"), JsonRequired]
        public long TagId { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Every field is a value or a string, so the copy shares nothing that can change.
        /// </summary>
        public Tag Clone()
        {
            return new Tag
            {
                TagId = TagId,
                Name = Name,
                Description = Description,
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
