/*
 * Key for the exporting interface, and the file formats exporting can write.
 */
namespace Fenreria.Interfaces.Exporting
{
    public enum ExportingInterfaces
    {
        EXPORTING
    }

    public enum ExportingExtensions
    { 
        ASCII,
        BMP,
        GIF,
        JPEG,
        PNG,
        TIFF
    }
}
