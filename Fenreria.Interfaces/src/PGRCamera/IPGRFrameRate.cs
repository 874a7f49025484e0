/*
 * Adds a FrameRateLock flag and a SetFormat taking a frame format to the frame-rate contract.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGRFrameRate : IFrameRate, ISupportServerChange
{
    bool FrameRateLock { get; set; }

    void SetFormat(IPGRFrameFormat pgrFrameFormat);
}
