/*
 * JSON body for UnitsApiClient.UpdateUnitAsync, carrying a name, optional account and location
 * ids, and a list of tag ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.CloudApi
{
  [JsonObject]
  public class UpdateUnitDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("accountId")]
    public long? AccountId { get; set; }

    [JsonProperty("locationId")]
    public long? LocationId { get; set; }

    [JsonProperty("tagIds")]
    public List<long> TagIds { get; set; }
  }
}
