using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls the action with each value of a dictionary.
        /// </summary>
        public static void ForEachValue<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary, Action<TValue> action)
        {
            foreach (var pair in dictionary)
            {
                action(pair.Value);
            }
        }
    }
}
