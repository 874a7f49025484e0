using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a raw float parameter
    /// </summary>
    public class PleoraFloat : IPleoraFloatParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenFloat _parm;
        /// <summary>
        /// Per-instance lock, taken inside the process-wide SerialMutex.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraFloat(PvGenFloat parm)
        {
            _parm = parm;
            // Rejects a null SDK parameter; the parameter array turns this into a null lookup
            // result.
            if (_parm == null) throw new InvalidOperationException("Invalid float parameter creation");
        }

        /// <summary>
        /// Holds the float parameter's current value
        /// </summary>
        public float Value
        {
            get
            {
                // SerialMutex serialises device access across all wrappers; the finally block
                // always releases it.
                SerialMutex.Wait();
                try
                {
                    // The SDK value is narrowed to float, so precision beyond about 7 significant
                    // digits is lost.
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return (float) _parm.Value;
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
                    // An SDK rejection, such as an out-of-range value, rethrows as
                    // PleoraException.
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
        /// Returns the maximum value for the float parameter (device specific and pixel format dependent)
        /// </summary>
        public float Max
        {
            get
            {
                SerialMutex.Wait();
                try
                {
                    // The limits are read live on each call and narrowed to float like Value.
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return (float) _parm.Max;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }

        /// <summary>
        /// Returns the minimum value for the float parameter  (device specific and pixel format dependent)
        /// </summary>
        public float Min
        {
            get
            {
                SerialMutex.Wait();
                try
                {
                    return PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                            return (float) _parm.Min;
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
