using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Hands the entry of key to update, after adding the one that create makes when the key
        /// is missing.
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            Func<TKey, TValue> create, Action<TValue> update)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = create(key);
                dictionary.Add(key, value);
            }

            update(value);
        }
    }
}
