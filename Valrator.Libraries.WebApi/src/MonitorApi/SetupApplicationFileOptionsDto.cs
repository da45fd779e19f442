/*
 * Lists vendor names and, keyed by vendor name, the setup file entries for each vendor. Neither
 * property is required, so either can be null.
 */
using Valrator.Libraries.WebApi.CloudApi;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class SetupApplicationFileOptionsDto
    {
        [Newtonsoft.Json.JsonProperty("vendors")]
        public List<string> Vendors { get; set; }

        [Newtonsoft.Json.JsonProperty("vendorFiles")]
        public Dictionary<string, List<SetupApplicationFileDto>> VendorFiles { get; set; }
    }
}
