using System;
using System.Collections.Generic;

namespace Valrator.Libraries.CoreFramework
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// A duration in words, e.g. "1 hour, 5 minutes, 3 seconds"; under a second it shows the
        /// milliseconds.
        /// </summary>
        public static string ToReadableString(this TimeSpan timeSpan)
        {
            // Zero parts are skipped: 1 day, 0 hours, 5 minutes, 0 seconds gives "1 day, 5
            // minutes".
            var parts = new List<string>();
            AddPart(parts, timeSpan.Days, "day");
            AddPart(parts, timeSpan.Hours, "hour");
            AddPart(parts, timeSpan.Minutes, "minute");
            AddPart(parts, timeSpan.Seconds, "second");
            // Reached only when days through seconds are all zero; TimeSpan.Zero gives "0
            // milliseconds".
            if (parts.Count == 0)
            {
                parts.Add($"{timeSpan.Milliseconds} milliseconds");
            }

            return string.Join(", ", parts);
        }

        private static void AddPart(List<string> parts, int value, string unit)
        {
            if (value != 0)
            {
                // Only exactly 1 is singular.
                parts.Add(value == 1 ? $"1 {unit}" : $"{value} {unit}s");
            }
        }
    }
}
