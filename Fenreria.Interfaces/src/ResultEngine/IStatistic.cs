using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
	/// <summary>
	/// Tracks the values of one result and derives min, max, mean, standard deviation and sample
	/// size from them.
	/// </summary>
	public interface IStatistic : ICalculation, ICalculate, IServerChange, ISupportServerChange
	{
        /// <summary>
        /// Masks the minimum result of this statistic
        /// </summary>
        IResult Min { get; }

        /// <summary>
        /// Masks the maximum result of this statistic
        /// </summary>
        IResult Max { get; }

        /// <summary>
        /// Masks the standard deviation result of this statistic
        /// </summary>
        IResult StdDev { get; }
        
        /// <summary>
        /// Masks the measured mean result of this statistic
        /// </summary>
        IResult Mean { get; }

        /// <summary>
        /// Masks the sample size result of this statistic
        /// </summary>
        IResult SampleSize { get; }

        /// <summary>
        /// Provide the value list used by the statistic to track measurents
        /// </summary>
        IList<double> ValueList { get; }

        /// <summary>
        /// Removes whatever measurement index was specified in valueList.  
        /// The EditableStatsInfoHelper for the UI should call this and be the only thing to do so
        /// </summary>
        /// <param name="index"></param>
        void RemoveValue(int index);

        /// <summary>
        /// Maximum number of samples; null means no limit. Reaching it raises CapacityFilled.
        /// </summary>
        int? Capacity { get; set; }

        /// <summary>
        /// Add a statistic value and recalculate.  If passed null, it will skip adding the value (but not recalc)
        /// </summary>
        /// <param name="val">Value to add or null to skip</param>
        void NextValue(double? val);

        /// <summary>
        /// Re-initialize.  Assumed that it is called from Master statistic.
        /// </summary>
        void Reset();
        /// <summary>
        /// Only an enabled statistic takes in values.
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// Write-only link to the master statistic that supplies the shared settings.
        /// </summary>
        IMasterStatistic MasterStat { set; }
    }
}
