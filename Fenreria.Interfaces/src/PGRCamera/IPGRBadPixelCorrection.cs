using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

/// <summary>
/// The bad pixel list that a PGR2 camera (102) keeps on the camera.
/// </summary>
public interface IPGRBadPixelCorrection : IBadPixelCorrection, IPersistent, ISupportServerChange
{
}
