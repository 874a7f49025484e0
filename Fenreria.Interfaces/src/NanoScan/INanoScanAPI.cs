/*
 * Opens a NanoScan device and reports the outcome only as a bool.
 */
namespace Fenreria.Interfaces.NanoScan;

public interface INanoScanAPI
{
    bool OpenDevice();
}
