/*
 * Holds the contact and account details gathered at registration. Nothing is required, and every
 * field is a string.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// ItemNullValueHandling.Include writes each unset property as an explicit JSON null, even when
    /// the serializer's own settings would drop nulls.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Include)]
    public class RegistrationDataDto
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountType")]
        public string AccountType { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string EmailAddress { get; set; }

        [JsonProperty("phone")]
        public string PhoneNumber { get; set; }

        [JsonProperty("address1")]
        public string Address1 { get; set; }

        [JsonProperty("address2")]
        public string Address2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Builds a short label from the name, email and account fields only, leaving out phone and
        /// postal fields. Null parts print as empty, so a blank object yields " &lt;&gt;
        /// (AccountName: , AccountType: )".
        /// </summary>
        public override string ToString()
        {
            return $"{FirstName} {LastName} <{EmailAddress}> (AccountName: {AccountName}, AccountType: {AccountType})";
        }
    }
}
