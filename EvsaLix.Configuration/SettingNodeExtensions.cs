using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Settings kept as plain nested dictionaries (as a JSON settings file holds them): a node is
    /// an IDictionary&lt;string, object&gt; value, reached by a SettingPath from the root one.
    /// </summary>
    public static class SettingNodeExtensions
    {
        /// <summary>
        /// The node at the path; a new empty one (not added) when a name on the path is missing;
        /// null when a name on the path holds a value that is no node.
        /// </summary>
        public static IDictionary<string, object> GetNodeOrEmpty(this IDictionary<string, object> root, SettingPath path)
        {
            var node = root;
            foreach (var name in path.Segments)
            {
                if (!node.TryGetValue(name, out var value))
                {
                    return new Dictionary<string, object>();
                }
                node = value as IDictionary<string, object>;
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>
        /// The node at the path, adding the missing nodes on the way; null when a name on the path
        /// holds a value that is no node.
        /// </summary>
        public static IDictionary<string, object> GetOrCreateNode(this IDictionary<string, object> root, SettingPath path)
        {
            var node = root;
            foreach (var name in path.Segments)
            {
                if (!node.TryGetValue(name, out var value))
                {
                    value = new Dictionary<string, object>();
                    node.Add(name, value);
                }
                node = value as IDictionary<string, object>;
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }

        public static void SetOrAdd(this IDictionary<string, object> node, string key, object value)
        {
            node[key] = value;
        }
    }
}
