using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a raw register parameter
    /// </summary>
    public class PleoraRegister : IPleoraRegisterParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenRegister _parm;
        /// <summary>
        /// Per-instance lock, taken inside the process-wide SerialMutex.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraRegister(PvGenRegister parm)
        {
            _parm = parm;
            // A null SDK parameter is rejected here; PleoraParameterArray catches this and returns
            // null.
            if (_parm == null) throw new InvalidOperationException("Invalid register parameter creation");
        }

        /// <summary>
        /// Returns the binary length of the data stored in the register
        /// </summary>
        public int Length
        {
            get
            {
                // SerialMutex serialises SDK calls across every parameter wrapper; the finally
                // block releases it even when the call throws.
                SerialMutex.Wait();
                try
                {
                    // An SDK failure rethrows as PleoraException.
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return (int) _parm.Length;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }

        /// <summary>
        /// Gets the binary blob data of length 'length' and copies it into the array
        /// </summary>
        /// <param name="buffer">destination array stored to</param>
        /// <param name="length">amount of data to retrieve</param>
        public void Get(byte[] buffer, int length)
        {
            SerialMutex.Wait();
            try
            {
                PleoraErrorHelper.ExecuteAndWrap(() =>
                {
                    lock (_lock)
                    {
                        unsafe
                        {
                            // The SDK always reads the full register length; only the first
                            // 'length' bytes are copied out.
                            var len = _parm.Length;
                            var tmp = new byte[len];
                            fixed (byte* p = tmp)
                                _parm.Get(p, len);
                            // Throws ArgumentException if 'length' is larger than the register or
                            // the destination buffer.
                            Array.Copy(tmp, buffer, length);
                        }
                    }
                });
            }
            finally
            {
                SerialMutex.Release();
            }
        }

        /// <summary>
        /// Sets the binary blob data of length 'length' from the array
        /// </summary>
        /// <param name="buffer">source array where data is sourced from</param>
        /// <param name="length">amount of data to set</param>
        public void Set(byte[] buffer, int length)
        {
            SerialMutex.Wait();
            try
            {
                PleoraErrorHelper.ExecuteAndWrap(() =>
                {
                    lock (_lock)
                    {
                        unsafe
                        {
                            // The full register is always written. Bytes beyond 'length' are sent
                            // as zeros, so they overwrite the device's current contents.
                            var len = _parm.Length;
                            var tmp = new byte[len];
                            Array.Copy(buffer, tmp, length);
                            fixed (byte* p = tmp)
                                _parm.Set(p, len);
                        }
                    }
                });
            }
            finally
            {
                SerialMutex.Release();
            }
        }
    }
}
