/*
 * Looks up typed resources in a ResourceDictionary, checking its own keys first and then its
 * merged dictionaries depth-first. Also adds one dictionary to another's merged list.
 */
using System.Windows.Controls;

namespace System.Windows
{
    public static class ResourceDictionaryExtensions
    {
        public static ControlTemplate GetControlTemplate(this ResourceDictionary dictionary, object key)
        {
            return GetResource<ControlTemplate>(dictionary, key);
        }

        public static DataTemplate GetDataTemplate(this ResourceDictionary dictionary, object key)
        {
            return GetResource<DataTemplate>(dictionary, key);
        }

        public static Style GetStyle(this ResourceDictionary dictionary, object key)
        {
            return GetResource<Style>(dictionary, key);
        }

        public static void MergeResources(this ResourceDictionary targetDictionary, ResourceDictionary mergingDictionary)
        {
            if (targetDictionary == null)
            {
                throw new ArgumentNullException(nameof(targetDictionary));
            }

            if (mergingDictionary == null)
            {
                throw new ArgumentNullException(nameof(mergingDictionary));
            }

            // The dictionary is added by reference, so later changes to mergingDictionary show
            // through the target.
            targetDictionary.MergedDictionaries.Add(mergingDictionary);
        }

        private static object GetResource(ResourceDictionary dictionary, object key)
        {
            if (dictionary.Contains(key))
            {
                return dictionary[key];
            }

            object resource = null;
            // Merged dictionaries are tried in list order, each one recursively, and the first
            // non-null result wins. A key whose stored value is null is treated as not found.
            foreach (var d in dictionary.MergedDictionaries)
            {
                resource = GetResource(d, key);
                if (resource != null)
                {
                    break;
                }
            }

            return resource;
        }

        private static T GetResource<T>(ResourceDictionary dictionary, object key)
        {
            var resource = GetResource(dictionary, key);
            // A missing key gives default(T). A resource stored under the key with a different
            // type makes the cast throw InvalidCastException.
            return resource == null ? default(T) : (T)resource;
        }
    }
}
