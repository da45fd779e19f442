using System;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Helpers the device watch services (Valrator.Libraries.Monitoring's SSDP discovery) use.
    /// </summary>
    public static class DeviceWatchExtensions
    {
        /// <summary>
        /// The enum member named by the text, case ignored; text that names none throws
        /// ArgumentException.
        /// </summary>
        public static T ParseEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
