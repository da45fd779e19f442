/*
 * Tag data read and written as JSON, with a title, a description, a string reference type and a
 * numeric reference type ID; all four must be present and non-null to deserialize.
 */
#region Using Directives

using Newtonsoft.Json;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class DynamicTag
    {
        [JsonProperty("title")]
        [JsonRequired]
        public string Title { get; set; }

        [JsonProperty("description")]
        [JsonRequired]
        public string Description { get; set; }

        [JsonProperty("referenceType")]
        [JsonRequired]
        public string ReferenceType { get; set; }

        [JsonProperty("referenceTypeId")]
        [JsonRequired]
        public long ReferenceTypeId { get; set; }
    }
}
