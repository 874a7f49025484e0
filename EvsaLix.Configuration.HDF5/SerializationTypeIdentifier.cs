using System;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// A project class used to describe a type used during serialization, comprised of the type name and the assembly name.
    /// </summary>
    public class SerializationTypeIdentifier
    {
        /// <summary>
        /// Construct an instance of a SerializationTypeIdentifier
        /// </summary>
        /// <param name="assemblyName">The full name of the Assembly</param>
        /// <param name="typeName">The full name of the Type</param>
        public SerializationTypeIdentifier(string assemblyName, string typeName)
        {
            // Values are stored as given, with no checks, so null or malformed names reach
            // Type.GetType unchanged.
            AssemblyName = assemblyName;
            TypeName = typeName;
        }

        /// <summary>
        /// The full name of the Assembly
        /// </summary>
        public string AssemblyName { get; }

        /// <summary>
        /// The full name of the Type
        /// </summary>
        public string TypeName { get; }

        /// <summary>
        /// Build a type based on the supplied data
        /// </summary>
        /// <returns>the type object constructed from the data</returns>
        public Type CreateType()
        {
            // Joins the names into an assembly-qualified form, e.g. "Ns.Foo, MyAsm". Type.GetType
            // returns null rather than throwing when the type cannot be found, so callers must
            // handle a null result.
            return Type.GetType(string.Format("{0}, {1}", TypeName, AssemblyName));
        }
    }
}
