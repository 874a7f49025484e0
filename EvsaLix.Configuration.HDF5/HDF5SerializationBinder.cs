using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// This SerializationBinder will attempt to correct any type identifier names from an old namespace to a newer namespace.
    /// </summary>
    public class HDF5SerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Matches the old namespace text anywhere in a name, so nested names such as
        /// "Fenreria.UI.Shared.Models" are also rewritten by prefix.
        /// </summary>
        private static readonly Regex FenreriaSharedRegex = new Regex(Regex.Escape("Fenreria.UI.Shared"), RegexOptions.Compiled);
        private static readonly Regex FenreriaControlsRegex = new Regex(Regex.Escape("Fenreria.UI.Controls"), RegexOptions.Compiled);
        /// <summary>
        /// Removes the version, culture and public key token so a saved name binds to whatever
        /// build is loaded. "Culture=.*," is greedy and runs to the last comma in the string.
        /// </summary>
        private static readonly Regex SimpleNameRegex = new Regex(@"(Version=\d+\.\d+\.\d+\.\d+,?|Culture=.*,|PublicKeyToken=.*[,\)]?)", RegexOptions.Compiled);

        /// <summary>
        /// Convert a type based on a serializationTypeInfo object into a Type object.
        /// </summary>
        /// <param name="assemblyName">The full name of the Assembly</param>
        /// <param name="typeName">The full name of the Type</param>
        /// <returns>A valid type that is compatible from what was serialized</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Names are cleaned before lookup, so a subclass overriding GetBindingType only ever
            // sees the cleaned, current-namespace names.
            var serializationTypeIdentifier = CleanType(new SerializationTypeIdentifier(assemblyName, typeName));
            return GetBindingType(serializationTypeIdentifier);
        }

        #region Cleanup
        /// <summary>
        /// Strips the version, culture and public key token from the assembly name and maps old namespaces in the assembly and type names onto their current ones.
        /// </summary>
        protected virtual SerializationTypeIdentifier CleanType(SerializationTypeIdentifier serializationTypeIdentifier)
        {
            var assemblyName = SimpleNameRegex.Replace(serializationTypeIdentifier.AssemblyName, string.Empty).Trim(',', ' ');
            // The assembly name gets the same namespace mapping as the type name, so an assembly
            // renamed together with its namespace still resolves.
            assemblyName = FixUpChangedNamespaces(assemblyName);
            var typeName = FixUpChangedNamespaces(serializationTypeIdentifier.TypeName);

            return new SerializationTypeIdentifier(assemblyName, typeName);
        }

        private string FixUpChangedNamespaces(string input)
        {
            // Replacements run in a fixed order, and the second runs on the output of the first. A
            // new mapping whose result contains an old name must be placed with that in mind.
            var asmName = FenreriaSharedRegex.Replace(input, "Fenreria.UI.Client");
            asmName = FenreriaControlsRegex.Replace(asmName, "Fenreria.UI.Shell");
            return asmName;
        }
        #endregion

        /// <summary>
        /// Override this to change how a cleaned identifier is resolved, for example to look in
        /// assemblies Type.GetType would not find.
        /// </summary>
        protected virtual Type GetBindingType(SerializationTypeIdentifier serializationTypeIdentifier)
        {
            return serializationTypeIdentifier.CreateType();
        }

        #region Values kept as text
        /// <summary>
        /// Whether values of this type are stored as the text SerializeAsString gives rather than in
        /// binary form; a subclass names the types it writes as text.
        /// </summary>
        public virtual bool PreferSerializeAsString(Type type)
        {
            return false;
        }

        /// <summary>
        /// The text that the type's converter makes of the value, in the invariant culture.
        /// </summary>
        public virtual string SerializeAsString(Type type, object value)
        {
            return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
        }

        /// <summary>
        /// The value that the type's converter reads from the text, or null when it can read none.
        /// </summary>
        public virtual object TryDeserializeFromString(Type type, string stringValue)
        {
            var converter = TypeDescriptor.GetConverter(type);
            if (!converter.CanConvertFrom(typeof(string)))
            {
                return null;
            }
            try
            {
                return converter.ConvertFromInvariantString(stringValue);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
