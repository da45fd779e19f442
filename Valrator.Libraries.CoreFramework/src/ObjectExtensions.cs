namespace Valrator.Libraries.CoreFramework
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value's text, or an empty string for null.
        /// </summary>
        public static string ValueOrEmpty(this object value)
        {
            return value.ValueOrEmpty(string.Empty);
        }

        /// <summary>
        /// The value's text, or the given text for null.
        /// </summary>
        public static string ValueOrEmpty(this object value, string ifNull)
        {
            return value?.ToString() ?? ifNull;
        }
    }
}
