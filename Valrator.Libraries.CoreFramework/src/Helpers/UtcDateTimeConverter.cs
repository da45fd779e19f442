using System;
using System.ComponentModel;
using System.Globalization;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>Converts date instances between UTC and local time.</summary>
    public sealed class UtcDateTimeConverter : DateTimeConverter
    {
        /// <summary>Converts the date to UTC.</summary>
        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            // The base converter parses the value; the result is then shifted to UTC, with an
            // Unspecified kind treated as local.
            var date = (DateTime)base.ConvertFrom(context, culture, value);
            return date.ToUniversalTime();
        }
    }
}
