using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A shared hook for the optical scale factor. A set override takes precedence over the value
    /// linked from optics.
    /// </summary>
    public interface IScaleTranslator
    {
        /// <summary>
        /// When set then we override the automatic linking to optics.
        /// Making this null will revert back to the ezoptics
        /// What this is here for is mostly for ISO and PTM because we
        /// don't have the ability to get that information from there
        /// and it makes it easier to calculate them up here. Since the
        /// Scale factor that is returned from ezoptics is necessary for many
        /// calculations PTM/ISO use this for those calculations.
        /// </summary>
        double? OpticalScaleMultiplierOverride
        {
            // Assigning null removes the override and returns to the linked value; any non-null
            // value, including zero, is used as given.
            get;
            set;
        }

        /// <summary>
        /// Returns the actual current scale factor. If there is something
        /// in ScaleMultiplierOverride then it uses that, otherwise it goes
        /// to ezoptics.
        /// </summary>
        double OpticalScaleMultiplier
        {
            // This is read-only. It reflects whichever of the override or the linked value is in
            // force, so callers should read it again after the override changes rather than cache
            // it.
            get;
        }
    }
}
