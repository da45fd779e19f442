using Newtonsoft.Json;

namespace Valrator.Libraries.Core
{
    /// <summary>
    /// The project's JSON format for settings and configuration files: indented, nulls left out.
    /// </summary>
    public static class Utils
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, SerializerSettings);
        }
    }
}
