namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// Turns the values that an HDF5 file holds no type of its own for into the bytes of a text
    /// dataset, and back. The program hands one in through the trunk, so its binder decides which
    /// types are read back and how.
    /// </summary>
    public interface IHDF5Serializer
    {
        byte[] Serialize(object value);

        /// <summary>
        /// The value stored as data for the named type, or null when it cannot be read back.
        /// </summary>
        object Deserialize(string assemblyName, string typeName, byte[] data);
    }
}
