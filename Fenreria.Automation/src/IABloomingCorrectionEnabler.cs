/*
 * Automation switch for blooming correction, with its wavelength and an availability flag.
 */
namespace Fenreria.Automation
{

    public interface IABloomingCorrectionEnabler
    {
        bool Enabled { get; set; }
        int Wavelength { get; set; }
        bool CorrectionIsAvailable { get; }
    }
}
