/*
 * Serialization binder built on the common HDF5 binder. CleanType returns whatever the base class
 * produces, unchanged.
 */
using System.Collections.Concurrent;
using EvsaLix.Configuration.HDF5;
using Fenreria.HDF5Persister;

namespace BG.Setup
{
    public class BGSerializationBinder : CommonHDF5SerializationBinder
    {
        protected override SerializationTypeIdentifier CleanType(SerializationTypeIdentifier serializationTypeIdentifier)
        {
            return base.CleanType(serializationTypeIdentifier);
        }

    }
}
