namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using global::System;
    using global::System.Linq;
    using global::System.Net.NetworkInformation;

    /// <summary>
    /// Physical MAC address serialization/deserialization override adding support for PhysicalAddress addresses.
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.JsonConverter" />
    public class MacConverter : JsonConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType)
        {
            // Only PhysicalAddress is handled; string MAC members of these models pass through
            // untouched.
            return objectType == typeof(PhysicalAddress);
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader" /> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read. If there is no existing value then <c>null</c>
        /// will be used.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The object value.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole token consumes it even when it is not a string, keeping the reader
            // positioned correctly.
            JToken t = JToken.Load(reader);
            if (t.Type == JTokenType.String)
            {
                // Strips ":" and "-" and upper-cases so "aa:bb:cc:dd:ee:ff" and
                // "AA-BB-CC-DD-EE-FF" both become "AABBCCDDEEFF"; invalid hex throws
                // FormatException.
                return PhysicalAddress.Parse((t.ToObject<string>()).Replace(":", "").Replace("-", "").ToUpper());
            }

            // Null, numbers and other non-string tokens all yield a null address.
            return null;
        }

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter" /> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value makes the "as" cast null and this call throws.
            byte[] addressBytes = (value as PhysicalAddress).GetAddressBytes();
            // Each byte becomes two upper-case hex digits joined by colons, e.g. bytes 0A 1B 2C 3D
            // 4E 5F give "0A:1B:2C:3D:4E:5F".
            var str = string.Join(":", addressBytes.Select(b => string.Format("{0:X2}", b)));
            serializer.Serialize(writer, str);
        }
    }
}
