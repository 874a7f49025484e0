/*
 * Per-line slope increment and offset fit on a frame, indexed by line; the frame is set directly
 * or passed to ProcessFrame.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface ILineFit
    {
        IFrame Frame { set; }
        int SampleSize { get; set; }

        double GetSlopeIncrement(int lineIndex);
        double GetOffset(int lineIndex);
        void ProcessFrame(IFrame f);
    }
}
