/*
 * Adds crosshair distances, cross-section area and two smallest-aperture results to the spatial
 * results of the base class. Each property name is mapped to its result-engine name in the
 * constructor. Each getter looks its value up by its own name, taken from the reflected getter
 * without "get_".
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationResultsSpatial : AutomationResultsSpatialBase, IAResultsSpatial
    {
        public AutomationResultsSpatial(ICoreLogicTrunk trunk) : base(trunk)
        {
            _resultNameMap[nameof(this.CentroidToCrosshair)] = "centroidCrossHairDistance";
            _resultNameMap[nameof(this.CrossSectionArea)] = "crossSectionArea";
            _resultNameMap[nameof(this.CursorToCrosshair)] = "cursorCrossHairDistance";
            _resultNameMap[nameof(this.DepsaProgrammable)] = "smallestAperatureProg";
            _resultNameMap[nameof(this.Depsa_86Point5)] = "smallestAperture865";
        }

        /// <summary>
        /// A renamed property keeps its lookup because both nameof above and the reflected name
        /// here follow the new name.
        /// </summary>
        public double CentroidToCrosshair { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double CrossSectionArea { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double CursorToCrosshair { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double DepsaProgrammable { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Depsa_86Point5 { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
    }
}
