/*
 * Holds an application's description (company, names, data and setup file types, user guide,
 * directories and graphics) and moves it to and from a JSON file. Deserialize reads the whole file
 * into a new instance, and Serialize writes this instance back as indented JSON. Both use the same
 * converters, so any Version and enum values round-trip as strings. Fields marked required in the
 * nested types are enforced by Newtonsoft during Deserialize. Equality compares every property and
 * hands nested objects to their own Equals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenreria.ApplicationName
{
    public class SerializableApplicationInfo :
        IEquatable<SerializableApplicationInfo>
    {
        public SerializableCompanyInfo CompanyInfo
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string Prefix
        {
            get;
            set;
        }

        public SerializableFileInfo DataFileInfo
        {
            get;
            set;
        }

        public SerializableFileInfo SetupFileInfo
        {
            get;
            set;
        }

        public SerializableUserGuideInfo UserGuideInfo
        {
            get;
            set;
        }

        public string SettingsDirectory
        {
            get;
            set;
        }

        public string ApplicationDataDirectory
        {
            get;
            set;
        }

        public SerializableGraphicsInfo GraphicsInfo
        {
            get;
            set;
        }

        #region IEquatable Implementation

        public bool Equals(SerializableApplicationInfo info)
        {
            // EqualityComparer.Default counts two null nested objects as equal and one null as
            // unequal; otherwise it calls the nested type's typed Equals. Strings compare
            // ordinally and case-sensitively, so "App" differs from "app".
            return info != null && EqualityComparer<SerializableCompanyInfo>.Default.Equals(CompanyInfo, info.CompanyInfo) 
                && DisplayName == info.DisplayName && Prefix == info.Prefix  
                && EqualityComparer<SerializableFileInfo>.Default.Equals(DataFileInfo, info.DataFileInfo) 
                && EqualityComparer<SerializableFileInfo>.Default.Equals(SetupFileInfo, info.SetupFileInfo) 
                && EqualityComparer<SerializableUserGuideInfo>.Default.Equals(UserGuideInfo, info.UserGuideInfo) 
                && SettingsDirectory == info.SettingsDirectory && ApplicationDataDirectory == info.ApplicationDataDirectory 
                && EqualityComparer<SerializableGraphicsInfo>.Default.Equals(GraphicsInfo, info.GraphicsInfo);
        }

        public static SerializableApplicationInfo Deserialize(string file)
        {
            // FileMode.Open throws if the file does not exist. FileShare.Read lets other readers
            // open it at the same time.
            using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new StreamReader(stream))
            {
                // The converters must match those in Serialize, or string-encoded enums and
                // versions written there would not read back.
                return JsonConvert.DeserializeObject<SerializableApplicationInfo>(reader.ReadToEnd(), new VersionConverter(), new StringEnumConverter());
            }
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for any other type, and the typed overload then returns
            // false.
            return Equals(obj as SerializableApplicationInfo);
        }

        public void Serialize(string file)
        {
            // File.Create replaces an existing file's contents. Disposing the writer flushes the
            // JSON before the stream closes.
            using (var stream = File.Create(file))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(this, Formatting.Indented, new VersionConverter(), new StringEnumConverter()));
            }
        }
        #endregion
    }
}
