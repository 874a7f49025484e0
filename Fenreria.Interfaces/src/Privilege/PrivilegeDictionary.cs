using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.Privilege
{
    /// <summary>
    /// Privilege settings by key: a panel's name gives the dictionary of that panel, an application
    /// type's or a user group's name gives whether it may use the panel. An absent key read through
    /// the indexer throws, so callers check ContainsKey first.
    /// </summary>
    [Serializable]
    public class PrivilegeDictionary : Dictionary<string, object>, IPrivilegeDictionary
    {
        public PrivilegeDictionary()
        {
        }

        protected PrivilegeDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        ICollection IPrivilegeDictionary.Keys => Keys;

        void IPrivilegeDictionary.Remove(string key) => Remove(key);
    }
}
