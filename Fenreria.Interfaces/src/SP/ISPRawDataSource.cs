/*
 * Extends a raw data source with SP video mode conversion, custom format access, and MCU and FPGA
 * version strings.
 */
using System;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Interfaces.SP
{
    public interface ISPRawDataSource : IRawDataSource
    {
        IFrameSetter ConvertToFrameSetter(SPCaptureVideoMode videoMode);

        ISPFrameSetter GetCustomFormat();

        String MCUVersion { get; }
        String FPGAVersion { get; }

    }
}
