using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a raw command parameter
    /// </summary>
    public class PleoraCommand : IPleoraCommandParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenCommand _parm;
        /// <summary>
        /// Per-instance lock, taken inside the process-wide SerialMutex.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraCommand(PvGenCommand parm)
        {
            _parm = parm;
            if (_parm == null) throw new InvalidOperationException("Invalid command parameter creation");
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult Execute()
        {
            // Commands go through the same process-wide serialisation as every other parameter
            // access.
            SerialMutex.Wait();
            try
            {
                // Unlike value access, a failed Execute returns an error result instead of
                // throwing.
                return PleoraErrorHelper.ExecuteAndWrap(() =>
                {
                    lock (_lock)
                    {
                        _parm.Execute();
                        return new PleoraResult(new PvResult(PvResultCode.OK));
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
