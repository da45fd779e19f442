/*
 * Provides four lowercase environment names as read-only strings, computed once when the class
 * initializes.
 */
using System;

namespace Valrator.Libraries.CoreFramework
{
    public static class EnvironmentNames
    {
        /// <summary>
        /// ToLower uses the current culture, so "Local" yields "local".
        /// </summary>
        public static readonly string Local = "Local".ToLower();
        public static readonly string Dev = "Dev".ToLower();
        public static readonly string Sat = "Sat".ToLower();
        public static readonly string Prod = "Prod".ToLower();
    }
}
