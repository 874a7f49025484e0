/*
 * Adds a parameterless SetFormat overload to the inherited PGR frame-rate contract.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGR2FrameRate : IPGRFrameRate
{
    void SetFormat();
}
