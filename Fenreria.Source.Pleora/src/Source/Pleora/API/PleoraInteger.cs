using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a raw Int64 parameter
    /// </summary>
    public class PleoraInteger : IPleoraIntegerParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenInteger _parm;
        /// <summary>
        /// Per-instance lock, taken inside the process-wide SerialMutex.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraInteger(PvGenInteger parm)
        {
            _parm = parm;
            // Rejects a null SDK parameter; the parameter array turns this into a null lookup
            // result.
            if (_parm == null) throw new InvalidOperationException("Invalid integer parameter creation");
        }

        /// <summary>
        /// Holds the integer parameter's current value
        /// </summary>
        public long Value
        {
            get
            {
                // SerialMutex serialises device access across all wrappers; the finally block
                // always releases it.
                SerialMutex.Wait();
                try
                {
                    // An SDK failure, such as an out-of-range value, surfaces as PleoraException.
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
                    // Writes go through the device; values must lie within Min..Max on the Incr
                    // step. For example, with Min 0 and Incr 4, the value 10 is not valid.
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

        /// <summary>
        /// Returns the maximum value for the integer parameter (device specific and pixel format dependent)
        /// </summary>
        public long Max
        {
            get
            {
                SerialMutex.Wait();
                try
                {
                    // Read from the device on every call and never cached, because the limits can
                    // change with other settings.
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return _parm.Max;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }

        /// <summary>
        /// Returns the minimum value for the integer parameter  (device specific and pixel format dependent)
        /// </summary>
        public long Min
        {
            get
            {
                SerialMutex.Wait();
                try
                {
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return _parm.Min;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }

        /// <summary>
        /// Returns the increment value for the integer parameter i.e. the valid values must be N * incr each increment 
        /// valid steps
        /// </summary>
        public long Incr
        {
            get
            {
                SerialMutex.Wait();
                try
                {
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return _parm.Increment;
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
