/*
 * Extends the raw data source with read-only X and Y pixel scales, a firmware version string and
 * camera-kind flags.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGRRawDataSource : RawDataSource.IRawDataSource, ISupportServerChange
{
    double PixelScaleXum { get; }

    double PixelScaleYum { get; }

    string FirmwareVersion { get; }

    bool IsUSB3 { get; }

    bool IsFX { get; }

    bool IsFirefly { get; }
}
