/*
 * Describes the company behind the application by a display name and two URLs. Two instances are
 * equal only when all three strings match exactly.
 */
using Newtonsoft.Json;
using System;

namespace Fenreria.ApplicationName
{
    public class SerializableCompanyInfo :
        IEquatable<SerializableCompanyInfo>
    {
        public string HelpUrl
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        /// <summary>
        /// With Required.Always, deserialization throws when DisplayName is missing or null.
        /// HelpUrl and Url may be left out.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string DisplayName
        {
            get;
            set;
        }

        #region IEquatable Implementation

        public bool Equals(SerializableCompanyInfo other)
        {
            return other != null && HelpUrl == other.HelpUrl && Url == other.Url && DisplayName == other.DisplayName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableCompanyInfo);
        }
        #endregion
    }
}
