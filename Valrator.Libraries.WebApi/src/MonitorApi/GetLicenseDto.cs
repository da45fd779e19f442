/*
 * Reports a license with its validity, error list and licensed port count. License, Valid and
 * LicensedPorts are Required.Always, so input lacking any of them, or with a null license, fails
 * to deserialize, and writing a null License throws; Errors is optional and omitted when null.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Core.Licensing;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetLicenseDto
    {
        private License license;
        private bool valid;
        private IList<string> errors;
        private int licensedPorts;

        [JsonProperty("license", Required = Required.Always)]
        public License License { get { return license; } set { license = value; } }

        [JsonProperty("valid", Required = Required.Always)]
        public bool Valid { get { return valid; } set { valid = value; } }

        [JsonProperty("errors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> Errors { get { return errors; } set { errors = value; } }

        [JsonProperty("licensedPorts", Required = Required.Always)]
        public int LicensedPorts { get { return licensedPorts; } set { licensedPorts = value; } }   
    }
}
