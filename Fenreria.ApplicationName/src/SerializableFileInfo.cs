/*
 * Describes one kind of file the application handles: a display name, a default directory and a
 * list of extensions. All three must be present and non-null in JSON. Equality compares the two
 * strings and then the extension lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Fenreria.ApplicationName
{
    public class SerializableFileInfo :
        IEquatable<SerializableFileInfo>
    {
        [JsonProperty(Required = Required.Always)]
        public string DisplayName
        {
            get;
            set;
        }

        [JsonProperty(Required = Required.Always)]
        public string DefaultDirectory
        {
            get;
            set;
        }

        [JsonProperty(Required = Required.Always)]
        public IList<string> Extensions
        {
            get;
            set;
        }

        #region IEquatable Implementation

        public bool Equals(SerializableFileInfo other)
        {
            // SequenceEqual is order-sensitive, so ["a","b"] is not equal to ["b","a"]. Both lists
            // must also have the same length.
            return other != null && DisplayName == other.DisplayName && DefaultDirectory == other.DefaultDirectory && Extensions.SequenceEqual(other.Extensions);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableFileInfo);
        }

        #endregion
    }
}
