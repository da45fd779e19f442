using System;
using System.Linq;

namespace Valrator.Libraries.CoreFramework
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Converts hex digits ("0A1B2C") to bytes; an odd number of digits throws.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("The hex string must have an even number of digits.");
            }

            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
