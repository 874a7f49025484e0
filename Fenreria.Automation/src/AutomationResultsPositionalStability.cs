/*
 * Exposes positional stability results to automation callers. The constructor maps each property
 * name to a result-engine name. Each getter uses its own name, read from the reflected getter with
 * "get_" removed, as the lookup key. Because nameof and the reflected name both follow the
 * property name, a renamed property stays paired with its map entry.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationResultsPositionalStability : AutomationResults, IAResultsPositionalStability
    {
        public AutomationResultsPositionalStability(ICoreLogicTrunk trunk) : base(trunk)
        {
            _resultNameMap[nameof(this.Azimuth)] = "PositionalStabilityOrientation";
            _resultNameMap[nameof(this.CenterX)] = "PositionalStabilityCentroidMeanX";
            _resultNameMap[nameof(this.CenterY)] = "PositionalStabilityCentroidMeanY";
            _resultNameMap[nameof(this.LastX)] = "PositionalStabilityCentroidX";
            _resultNameMap[nameof(this.LastY)] = "PositionalStabilityCentroidY";
            _resultNameMap[nameof(this.PositionalStability)] = "PositionalStabilityD4Sigma";
            _resultNameMap[nameof(this.PositionalStabilityX)] = "PositionalStabilityD4SigmaX";
            _resultNameMap[nameof(this.PositionalStabilityY)] = "PositionalStabilityD4SigmaY";
            _resultNameMap[nameof(this.SampleSize)] = "PositionalStabilitySampleCount";
        }

        /// <summary>
        /// Every getter here follows the same pattern: reflect its own name, look up the mapped
        /// result, and pass it through Result.
        /// </summary>
        public double Azimuth { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double CenterX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double CenterY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double LastX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double LastY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PositionalStability { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PositionalStabilityX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PositionalStabilityY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
        
        /// <summary>
        /// The double result is cast to int, which truncates toward zero, so 99.9 reads as 99.
        /// </summary>
        public int SampleSize { get { return (int)Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
    }
}
