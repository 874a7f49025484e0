using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

using EvsaLix.Results;

namespace ResultsLib.Static
{
    /// <summary>
    /// Ellipticity Force Off Axis
    /// </summary>
    /// <remarks>
    /// The presence of ellipticity will force SpectraView off axis when the 0 degree line is set to the X axis.
    /// </remarks>
    public class EllipticityForceOffAxis : Calculation
    {
        /// <summary>
        /// Republishes an existing ellipticity result under the "ellipticity" name so its presence
        /// can force the off-axis display.
        /// </summary>
        private readonly IResult _ellipticityForceOffAxis;
        private IResult _ellipticity;

        /// <summary>
        /// ctor
        /// </summary>
        public EllipticityForceOffAxis()
        {
            DefaultGroup = "spatial";
            Name = "ellipticity";

            // new result
            _ellipticityForceOffAxis = AddResult("ellipticity", ResultType.ResultInt);
        }

        /// <summary>
        /// Compute the data set results
        /// </summary>
        public override void Calculate()
        {
            // set the final result
            _ellipticityForceOffAxis.Value = _ellipticity.Value;
        }

        /// <summary>
        /// Initialize the dependant results
        /// </summary>
        public override void InitializeDependentResults()
        {
            // new dependent results
            _ellipticity = GetDependentResult("Ellipticity_DoesNotForceOffAxis");
            
            // update the iso info
            _ellipticityForceOffAxis.ISO = _ellipticity.ISO;
            // ISO attributes are copied so the republished result carries the same standard
            // reference as its source.
            _ellipticityForceOffAxis.ISOReference = _ellipticity.ISOReference;
        }

        // we don't need to release the original result because it is owned by a different program type, the result
        // engine will take care of releasing this result
    }
}
