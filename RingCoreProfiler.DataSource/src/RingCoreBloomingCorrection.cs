using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;


namespace RingCoreProfiler.DataSource
{
    /// <summary>
    /// RingCoreProfiler wants the wavelength to default to 1064.  Fortunately the
    /// setting flows through before the BMP ever changes enabled.
    /// This keeps the code from resetting the value after it is loaded from a BMP.
    /// </summary>
    public class RingCoreBloomingCorrection : BloomingCorrection
    {
        /// <summary>
        /// enforce the 1064 default
        /// </summary>
        public RingCoreBloomingCorrection() => Wavelength = 1064;
        /// <summary>
        /// if pixel size is set before wavelength, then once the camera is selected
        /// its camera's native wavelength is setup and everything is lost.
        /// </summary>
        public override int Wavelength { get => base.Wavelength; 
            // Enabled is only forced on when the base reports a correction is available for the
            // new wavelength; otherwise the existing Enabled state is left untouched, so loading a
            // wavelength never disables correction.
            set {
                base.Wavelength = value;
                if (CorrectionIsAvailable)
                    Enabled = true; // allow subsequent saves to remember the user's choice
            }
        }
    }
}
