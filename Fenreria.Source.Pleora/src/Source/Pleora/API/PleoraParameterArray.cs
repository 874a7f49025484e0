using System.Collections.Generic;
using EvsaLix.Extensions;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This helper class deals with parameter arrays
    /// </summary>
    public sealed class PleoraParameterArray : IPleoraParameterArray
    {
        /// <summary>
        /// Created by the owner's constructor and released in Dispose; the wrappers cached below
        /// hold parameters taken from it.
        /// </summary>
        private PvGenParameterArray _array;
        /// <summary>
        /// Cache of wrappers keyed by parameter name, so repeated lookups return the same wrapper
        /// object. Values are of mixed wrapper types; each getter casts to its own interface.
        /// </summary>
        private readonly Dictionary<string, object> _parmArray = new Dictionary<string, object>();
        /// <summary>
        /// Guards the check-then-insert on the cache so two threads cannot both create a wrapper
        /// for the same name.
        /// </summary>
        private readonly object _lock = new object();
        
        /// <summary>
        /// Constructor to set the parameter array object
        /// </summary>
        /// <param name="array">the parameter array</param>
        public PleoraParameterArray(PvGenParameterArray array)
        {
            _array = array;
        }

        /// <summary>
        /// Returns the register parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraRegisterParameter GetRegisterParameter(string parmName)
        {
            lock (_lock)
            {
                // Only a miss reaches the SDK; a hit returns the cached wrapper without touching
                // the device.
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // A null register or any SDK exception lands in the catch, so nothing is
                        // cached and the next call tries again.
                        _parmArray[parmName] = new PleoraRegister(_array.GetRegister(parmName));
                    }
                    catch
                    {
                        // Every failure, including an unknown name, becomes null rather than an
                        // exception; callers must check for null.
                        return null;
                    }
                }
                // The name was cached by whichever getter saw it first, so asking for it again as
                // a different type makes this cast throw InvalidCastException instead of returning
                // null.
                return (IPleoraRegisterParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the integer parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraIntegerParameter GetIntegerParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // A null from the SDK makes the wrapper constructor throw, which the catch
                        // turns into null.
                        _parmArray[parmName] = new PleoraInteger(_array.GetInteger(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                // Throws InvalidCastException if the name was first cached by a getter of a
                // different type.
                return (IPleoraIntegerParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the float parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraFloatParameter GetFloatParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // Any SDK or wrapper-constructor failure is caught below and yields null
                        // without caching.
                        _parmArray[parmName] = new PleoraFloat(_array.GetFloat(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                return (IPleoraFloatParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the command parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraCommandParameter GetCommandParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // Same create-or-null path as the other getters; the name is cached only
                        // on success.
                        _parmArray[parmName] = new PleoraCommand(_array.GetCommand(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                return (IPleoraCommandParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the enum parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraEnumParameter GetEnumParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // A failed lookup is not cached, so later calls retry against the SDK.
                        _parmArray[parmName] = new PleoraEnum(_array.GetEnum(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                return (IPleoraEnumParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the string parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraStringParameter GetStringParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // Same rule as the other getters: failure returns null and nothing is
                        // stored.
                        _parmArray[parmName] = new PleoraString(_array.GetString(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                return (IPleoraStringParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Returns the boolean parameter of the given name
        /// </summary>
        /// <param name="parmName">the name of the parameter to retrieve</param>
        /// <returns>the parameter or tries and creates the parameter if it's not found in the internal array or if there are any errors
        /// can return null if you are retrieving the <i>wrong type</i> of a parameter i.e. calling GetIntegerParameter for a boolean would result in
        /// null
        /// </returns>
        public IPleoraBooleanParameter GetBooleanParameter(string parmName)
        {
            lock (_lock)
            {
                if (!_parmArray.ContainsKey(parmName))
                {
                    try
                    {
                        // Same rule as the other getters: failure returns null and nothing is
                        // stored.
                        _parmArray[parmName] = new PleoraBoolean(_array.GetBoolean(parmName));
                    }
                    catch
                    {
                        return null;
                    }
                }
                return (IPleoraBooleanParameter)_parmArray[parmName];
            }
        }

        /// <summary>
        /// Disposes this object and the contents of the array
        /// </summary>
        public void Dispose()
        {
            // Wrappers are released before the SDK array that they were taken from. This loop does
            // not take _lock.
            foreach (var i in _parmArray.Values) i.TryDispose();
            _array?.Dispose();
            // Cleared so a second Dispose does not dispose the array again.
            _array = null;
        }
    }
}
