using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A site of an account; a unit belongs to at most one (Unit.LocationId).
    /// </summary>
    [JsonObject]
    public class Location : ICloneable
    {
        [JsonProperty("locationId"), JsonRequired]
        public long LocationId { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        public Location Clone()
        {
            return new Location
            {
                LocationId = LocationId,
                Name = Name,
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
