/*
 * Wraps an SDK string parameter so its value can be read and written. Each access waits on the
 * shared SerialMutex, then locks this instance. SDK errors are rethrown as
 * InvalidOperationException instead of going through PleoraErrorHelper.
 */
using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    public class PleoraString : IPleoraStringParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenString _parm;

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraString(PvGenString parm)
        {
            _parm = parm;
            // The null check fails construction at once, rather than on the first access to Value.
            if (_parm == null) throw new InvalidOperationException("Invalid string parameter creation");
        }
        /// <summary>
        /// Returns the string parameter's current value
        /// </summary>
        public string Value
        {
            get
            {
                // The mutex is taken before the instance lock, the same order the other parameter
                // wrappers use. The finally below releases it even when the read throws.
                SerialMutex.Wait();
                lock (this)
                {
                    try
                    {
                        return _parm.Value;
                    }
                    catch (PvException e)
                    {
                        // Only the result's description text survives; the PvResult itself is not
                        // carried on the exception.
                        throw new InvalidOperationException(e.Result.Description);
                    }
                    finally
                    {
                        SerialMutex.Release();
                    }
                }
            }
            set
            {
                SerialMutex.Wait();
                lock (this)
                {
                    try
                    {
                        // Writes follow the same mutex, lock and error path as reads.
                        _parm.Value = value;
                    }
                    catch (PvException e)
                    {
                        throw new InvalidOperationException(e.Result.Description);
                    }
                    finally
                    {
                        SerialMutex.Release();
                    }
                }
            }
        }
    }
}
