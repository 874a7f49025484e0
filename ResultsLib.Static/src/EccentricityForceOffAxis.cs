using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

using EvsaLix.Results;

namespace ResultsLib.Static
{
    /// <summary>
    /// Eccentricity Force Off Axis
    /// </summary>
    /// <remarks>
    /// The presence of eccentricity will force SpectraView off axis when the 0 degree line is set to the X axis.
    /// </remarks>
    public class EccentricityForceOffAxis : Calculation
    {
        /// <summary>
        /// Republishes an existing eccentricity result under the "eccentricity" name so its
        /// presence can force the off-axis display.
        /// </summary>
        private readonly IResult _eccentricityForcesOffAxis;
        private IResult _eccentricity;

        /// <summary>
        /// ctor
        /// </summary>
        public EccentricityForceOffAxis()
        {
            DefaultGroup = "spatial";
            Name = "eccentricity";

            // new result
            _eccentricityForcesOffAxis = AddResult("eccentricity", ResultType.ResultInt);
        }

        /// <summary>
        /// Initialize the dependant results
        /// </summary>
        public override void InitializeDependentResults()
        {
            // new dependent results
            _eccentricity = GetDependentResult("Eccentricity_DoesNotForceOffAxis");

            // update the iso info
            _eccentricityForcesOffAxis.ISO = _eccentricity.ISO;
            // ISO attributes are copied so the republished result carries the same standard
            // reference as its source.
            _eccentricityForcesOffAxis.ISOReference = _eccentricity.ISOReference;
        }

        /// <summary>
        /// Compute the data set results
        /// </summary>
        public override void Calculate()
        {
            // set the final result
            _eccentricityForcesOffAxis.Value = _eccentricity.Value;
        }

        // we don't need to release the original result because it is owned by a different program type, the result
        // engine will take care of releasing this result
    }
}
