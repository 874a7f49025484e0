using System;
using System.Collections.Generic;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class represents a parameter enumeration entry
    /// </summary>
    public class PleoraEnumEntry : IPleoraEnumEntry
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenEnumEntry _parm;

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraEnumEntry(PvGenEnumEntry parm)
        {
            _parm = parm;
            // Rejects a null entry; this escapes out of PossibleValues uncaught.
            if (_parm == null) throw new InvalidOperationException("Invalid enum parameter creation");
        }

        /// <summary>
        /// Returns the display name for this entry
        /// </summary>
        public string DisplayName => _parm.DisplayName;

        /// <summary>
        /// Returns the int value that this entry represents
        /// </summary>
        public int ValueInt => (int) _parm.ValueInt;

        /// <summary>
        /// Returns the string value that this entry represents (maybe not what is intended)
        /// </summary>
        public string ValueString => _parm.ValueString;
    }

    /// <summary>
    /// This represents an enum parameter
    /// </summary>
    public class PleoraEnum : IPleoraEnumParameter
    {
        /// <summary>
        /// the wrapped instance variable
        /// </summary>
        private PvGenEnum _parm;
        /// <summary>
        /// Per-instance lock, taken inside the process-wide SerialMutex.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// ctor to set the wrapped object
        /// </summary>
        /// <param name="parm">the wrapped parameter</param>
        public PleoraEnum(PvGenEnum parm)
        {
            _parm = parm;
            if (_parm == null) throw new InvalidOperationException("Invalid enum parameter creation");
        }

        /// <summary>
        /// Gets/sets the value of this enumeration
        /// </summary>
        public int Value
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
                            return (int) _parm.ValueInt;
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
                    PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        // The enum is set by its integer value, not its name; an SDK rejection
                        // rethrows as PleoraException.
                        lock (_lock)
                            _parm.ValueInt = value;
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
            }
        }

        /// <summary>
        /// Lists every entry the SDK reports, in index order, as a new list on each call.
        /// </summary>
        public List<IPleoraEnumEntry> PossibleValues
        {
            get
            {
                var values = new List<IPleoraEnumEntry>();
                SerialMutex.Wait();
                try
                {
                    PleoraErrorHelper.ExecuteAndWrap(() =>
                    {
                        lock (_lock)
                        {
                            // EntriesCount is re-read on every pass while the lock is held.
                            for (var i = 0; i < _parm.EntriesCount; i++)
                                values.Add(new PleoraEnumEntry(_parm.GetEntryByIndex(i)));
                        }
                    });
                }
                finally
                {
                    SerialMutex.Release();
                }
                // If the SDK fails partway, PleoraException propagates and this list is never
                // returned.
                return values;
            }
        }
    }
}
