/*
 * Turns a value into bytes and back, choosing for each type between UTF-8 text made by the binder
 * and BinaryFormatter output whose types the binder maps. Serialize and Deserialize both ask
 * PreferSerializeAsString of the type, so a value is read back in the form it was written in, as
 * long as BindToType resolves the stored names to that same type.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using EvsaLix.Diagnostics;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// Stores a value as the text its binder makes of it when the binder prefers text for the type,
    /// else in the binary form of the .NET serializer, whose types the binder resolves on reading.
    /// </summary>
    public class HDF5Serializer : IHDF5Serializer
    {
        private readonly IAppLogger _logger;
        private readonly HDF5SerializationBinder _binder;

        public HDF5Serializer(IAppLogger logger, HDF5SerializationBinder binder)
        {
            _logger = logger ?? EmptyAppLogger.Default;
            _binder = binder ?? throw new ArgumentNullException(nameof(binder));
        }

        public byte[] Serialize(object value)
        {
            var type = value.GetType();
            if (_binder.PreferSerializeAsString(type))
            {
                return Encoding.UTF8.GetBytes(_binder.SerializeAsString(type, value));
            }
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter { Binder = _binder }.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public object Deserialize(string assemblyName, string typeName, byte[] data)
        {
            try
            {
                var type = _binder.BindToType(assemblyName, typeName);
                // When BindToType gives null, the text branch is skipped and the bytes go to the
                // BinaryFormatter, which again resolves types through the binder.
                if (type != null && _binder.PreferSerializeAsString(type))
                {
                    return _binder.TryDeserializeFromString(type, Encoding.UTF8.GetString(data));
                }
                using (var stream = new MemoryStream(data))
                {
                    return new BinaryFormatter { Binder = _binder }.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                // Any failure in binding, text parsing or binary reading is logged and becomes
                // null, the result the interface gives when a value cannot be read back.
                _logger.Warning(ex, "A value of type {TypeName} could not be read back", typeName);
                return null;
            }
        }
    }
}
