/*
 * Exposes divergence results to automation callers. The constructor maps each property name to its
 * result-engine name. Each getter takes its own name from the reflected getter, with the
 * four-character "get_" prefix removed, and uses it as the lookup key.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationResultsDivergence : AutomationResults, IAResultsDivergence
    {
        public AutomationResultsDivergence(ISupportGetInterfaceX trunk) : base(trunk)
        {
            _resultNameMap[nameof(this.Angle)] = "divergenceDAngle";
            _resultNameMap[nameof(this.AngleXMajor)] = "divergenceAngle_XM_";
            _resultNameMap[nameof(this.AngleYMinor)] = "divergenceAngle_Ym_";
            _resultNameMap[nameof(this.RadiantIntensity)] = "radiantIntensity";
            // Entered as a literal string because this class declares no AngularFluence property
            // for nameof to refer to.
            _resultNameMap["AngularFluence"] = "angularFluence";
        }

        public double Angle { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
        public double AngleXMajor { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
        public double AngleYMinor { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
        public double RadiantIntensity { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
    }
}
