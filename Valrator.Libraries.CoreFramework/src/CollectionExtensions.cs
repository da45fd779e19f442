using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.CoreFramework
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public static string TryGetValue(this IDictionary<string, string> dictionary, string key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Removes the key; true when it was present.
        /// </summary>
        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryRemove(key, out _);
        }

        /// <summary>
        /// A new list holding a clone of every element (null elements stay null).
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> list)
            where T : ICloneable
        {
            return list.Select(item => item == null ? item : (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Removes every element that matches; returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }
    }
}
