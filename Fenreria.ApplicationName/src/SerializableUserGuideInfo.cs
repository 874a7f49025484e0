/*
 * Holds user guide sources for English, Japanese and Chinese. Only the English source must be
 * present and non-null in JSON, so the other two may stay null after deserialization. Equality
 * compares all three strings exactly.
 */
using System;
using Newtonsoft.Json;

namespace Fenreria.ApplicationName
{
    public class SerializableUserGuideInfo :
        IEquatable<SerializableUserGuideInfo>
    {
        [JsonProperty(Required = Required.Always)]
        public string EnglishUserGuideSource
        {
            get;
            set;
        }

        public string JapaneseUserGuideSource
        {
            get;
            set;
        }

        public string ChineseUserGuideSource
        {
            get;
            set;
        }

        #region IEquatable Implementation

        public override bool Equals(object obj)
        {
            // The cast turns any other type into null, so the typed overload below returns false.
            return Equals(obj as SerializableUserGuideInfo);
        }

        public bool Equals(SerializableUserGuideInfo other)
        {
            return other != null
                && EnglishUserGuideSource == other.EnglishUserGuideSource && JapaneseUserGuideSource == other.JapaneseUserGuideSource
                && ChineseUserGuideSource == other.ChineseUserGuideSource;
        }

        #endregion
    }
}
