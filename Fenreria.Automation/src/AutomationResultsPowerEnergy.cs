/*
 * Adds pulse power, efficiency, in-aperture percentage and average density results to the power
 * and energy results of the base class. The constructor registers each property name with its
 * result-engine name. Each getter looks its value up by its own property name, taken from the
 * reflected getter without "get_".
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationResultsPowerEnergy : AutomationResultsPowerEnergyBase, IAResultsPowerEnergy
    {
        public AutomationResultsPowerEnergy(ICoreLogicTrunk trunk) : base(trunk)
        {
            _resultNameMap[nameof(this.PeakPulsePower)] = "peakPulsePower";
            _resultNameMap[nameof(this.AveragePulsePower)] = "avgPulsePower";
            // The map key follows the property's spelling, Effeciency, while the result name is
            // efficiency.
            _resultNameMap[nameof(this.Effeciency)] = "efficiency";
            _resultNameMap[nameof(this.PercentInAperture)] = "percentInAperture";
            _resultNameMap[nameof(this.AveragePowerDensity)] = "avg_PE_Density";
        }

        public double PeakPulsePower { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double AveragePulsePower { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Effeciency { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PercentInAperture { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double AveragePowerDensity { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
    }
}
