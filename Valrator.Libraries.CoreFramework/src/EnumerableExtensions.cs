using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.CoreFramework
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Null and empty both give true. Any() reads at most one element, so a lazy source is not
        /// run to the end.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Runs the action for every element, at once.
        /// </summary>
        public static void Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            // A null source throws. An exception from the action stops the loop, so later elements
            // are never visited.
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
