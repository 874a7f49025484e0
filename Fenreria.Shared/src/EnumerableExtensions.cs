using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Shared
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence holds nothing (a data source finder's model filter, a list of
        /// licensed applications).
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        /// <summary>
        /// Stores the value under the key, replacing one stored before (the Quabevel enumerator's
        /// data sources by serial number).
        /// </summary>
        public static void SetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;
    }
}
