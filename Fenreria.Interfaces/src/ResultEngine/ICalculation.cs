using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using System.Collections.Generic;
using System;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A named calculation that owns a set of results and belongs to one partition.
    /// </summary>
    public interface ICalculation : ICalculate, IServerChange, ISupportServerChange
    {
        string Name { get; set; }

        string PartitionName { get; }  
        
        string DefaultGroup { get; set; }
        
        /// <summary>
        /// Results keyed by name; AddResult creates entries here.
        /// </summary>
        Dictionary<string, IResult> Results { get; }

        /// <summary>
        /// A read-only dictionary of dependent results. Typically, this is a copy of the active references in Results, but in cases
        /// where the calculation mutates depencies it will simply be a readonly view of the newest dependencies. This is used
        /// by IMonitorProcessess to build a dependency graph throughout the system. 
        /// </summary>
        IReadOnlyDictionary<string,IResult> DependentResults{ get; }

        /// <summary>
        /// Binds this calculation and its results to a partition through the engine.
        /// </summary>
        void SetPartitionName(ISupportInterfaceX engine); 

        void SetPartitionName(ISupportInterfaceX engine, string partitionName);

        IResult AddResult(string name, ResultType type);

        bool IsCurrent { get; }

        /// <summary>
        /// Kept only for compatibility; listener changes now arrive through IListenerChange, so new
        /// code must not rely on this.
        /// </summary>
        [Obsolete("This has been replaced by the IListenerChange router for notification of listner changes. Make sure any IResult implementation can support an IListenerChange callback.")]
        void CallbackRemoved(); 

        void ClearResultValues();

        void InitializeDependentResults();

        /// <summary>
        /// When true, result change events are held back, for example during bulk updates.
        /// </summary>
        bool SupressResultEvents { get; set; }

        /// <summary>
        /// Calculate entry point intended to run without letting failures escape to the caller.
        /// </summary>
        void SafeCalculate();

        /// <summary>
        /// A dead calculation is no longer active and should not be used.
        /// </summary>
        bool IsDead { get; }
    }
}
