/*
 * Frame information results for automation, adding frame identity, size, timing and camera
 * settings to the base members.
 */
namespace Fenreria.Automation
{
    public interface IAResultsFrameInfo : IAResultsFrameInfoBase
    {
        double ID { get; }
        double Width { get; }
        double Height { get; }
        /// <summary>
        /// AutomationResultsFrameInfo returns an OLE Automation date here, or 0.0 when the result
        /// has no value.
        /// </summary>
        double Timestamp { get; }
        double BitsPerPixel { get; }
        double ScaleMultiplier { get; }
        double OffsetX { get; }
        double OffsetY { get; }
        double BinningX { get; }
        double BinningY { get; }
        double Gamma { get; }
        double Temperature { get; }

    }
}
