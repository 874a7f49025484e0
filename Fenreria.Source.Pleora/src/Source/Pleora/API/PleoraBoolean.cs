using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a raw boolean parameter
    /// </summary>
    public class PleoraBoolean : IPleoraBooleanParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenBoolean _parm;
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraBoolean(PvGenBoolean parm)
        {
            _parm = parm;
            // Rejects a null SDK parameter; the parameter array turns this into a null lookup
            // result.
            if (_parm == null) throw new InvalidOperationException("Invalid boolean parameter creation");
        }

        /// <summary>
        /// Holds the boolean parameter's current value
        /// </summary>
        public bool Value
        {
            get
            {
                // SerialMutex serialises device access across all wrappers; the finally block
                // always releases it.
                SerialMutex.Wait();
                try
                {
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return _parm.Value;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
            set
            {
                SerialMutex.Wait();
                try
                {
                    // An SDK rejection rethrows as PleoraException.
                    PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            _parm.Value = value;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }
    }
}
