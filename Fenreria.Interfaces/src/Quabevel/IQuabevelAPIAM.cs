/*
 * Camera GPIO calls: configure, select outputs, read output and input bytes together, and write
 * outputs. Each call returns a bool.
 */
namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelAPIAM
    {
        bool LucamGpioConfigure(byte gpoEnable);

        bool LucamGpoSelect(byte gpoEnable);

        bool LucamGpioRead(
            out byte gpoValues,
            out byte gpiValues);
            
        bool LucamGpioWrite(byte gpoValues);
    }
}
