/*
 * Seven read-write on/off flags, each with a matching one-way change callback in
 * IQuabevelAccessChange.
 */
namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelAccess
    {
        bool FrameFormatOn { get; set; }

        bool FrameRateOn { get; set; }

        bool EGBOn { get; set; }

        bool TriggerOn { get; set; }
        bool CaptureOn { get; set; }
        bool LucamInfoOn { get; set; }
        bool LucamFWInfoOn { get; set; }
    }
}
