/*
 * Decides from one frame whether a beam is present, using a settable integer threshold.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IBeamDetector
    {
        int Threshold { get; set; }
        bool IsBeamPresent(IFrame f);
    }
}
