using System;
using System.Linq;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Compares two states node by node, as a setup on disk is compared with the running one.
    /// Child nodes are compared key by key, arrays element by element, other values with Equals. A
    /// key that holds null counts as missing, since a setup file holds no null.
    /// </summary>
    public class PersistentStateDictionaryComparer
    {
        /// <summary>
        /// Whether the two are equal and, when they are not, where the first difference lies, as
        /// "/RESULTS/MIN: 1 differs from 2".
        /// </summary>
        public (bool AreEqual, string Difference) Compare(object first, object second)
        {
            var difference = FindDifference(string.Empty, first, second);
            return (difference == null, difference ?? string.Empty);
        }

        private static string FindDifference(string path, object first, object second)
        {
            if (first is IPersistentStateDictionary firstNode && second is IPersistentStateDictionary secondNode)
            {
                foreach (var key in firstNode.Keys.Union(secondNode.Keys))
                {
                    var difference = FindDifference(path + "/" + key, ValueOrNull(firstNode, key), ValueOrNull(secondNode, key));
                    if (difference != null)
                    {
                        return difference;
                    }
                }
                return null;
            }
            if (first is Array firstArray && second is Array secondArray)
            {
                if (firstArray.GetType() == secondArray.GetType()
                    && firstArray.Length == secondArray.Length
                    && firstArray.Cast<object>().SequenceEqual(secondArray.Cast<object>()))
                {
                    return null;
                }
                return $"{Where(path)}: the arrays differ";
            }
            return Equals(first, second) ? null : $"{Where(path)}: {Describe(first)} differs from {Describe(second)}";
        }

        private static string Where(string path) => path.Length == 0 ? "/" : path;

        private static object ValueOrNull(IPersistentStateDictionary node, string key) => node.ContainsKey(key) ? node[key] : null;

        private static string Describe(object value) => value == null ? "nothing" : value is IPersistentStateDictionary ? "a node" : value.ToString();
    }
}
