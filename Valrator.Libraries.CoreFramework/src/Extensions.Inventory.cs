using System;
using System.Linq;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// String and enum helpers the hardware inventory (Valrator.Libraries.Monitoring's DeviceService and its RAID readers) uses.
    /// </summary>
    public static class InventoryExtensions
    {
        /// <summary>
        /// The value as compared for validation: trimmed and lower case (null stays null).
        /// </summary>
        public static string ValidationClean(this string value)
        {
            return value?.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// True when the value equals one of the values given (a null list holds none).
        /// </summary>
        public static bool In(this string value, params string[] values)
        {
            return values != null && values.Contains(value);
        }

        /// <summary>
        /// The names of the single-bit flags set in a flags value, e.g. "BROKEN, REBUILDING"; names
        /// of combined values are left out. A value with no single bit set gives its plain name.
        /// </summary>
        public static string ToStringUniqueFlags(this Enum value)
        {
            var bits = Convert.ToUInt64(value);
            var names = Enum.GetValues(value.GetType()).Cast<Enum>()
                .Select(flag => new { Name = flag.ToString(), Bit = Convert.ToUInt64(flag) })
                .Where(flag => flag.Bit != 0 && (flag.Bit & (flag.Bit - 1)) == 0 && (bits & flag.Bit) != 0)
                .Select(flag => flag.Name)
                .Distinct()
                .ToList();

            return names.Any() ? string.Join(", ", names) : value.ToString();
        }
    }
}
