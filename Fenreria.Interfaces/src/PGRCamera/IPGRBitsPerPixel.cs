/*
 * Extends the bits-per-pixel setting with write-only default bit depth and master encoding.
 */
namespace Fenreria.Interfaces.PGRCamera;

public interface IPGRBitsPerPixel : RawDataSource.Config.IBitsPerPixel
{
    int DefaultBitsPerPixel { set;  }

    DataEncoding MasterEncoding { set; }
}
