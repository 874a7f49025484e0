/*
 * Settable aperture geometry: an enable flag, shape, center, width, height and rotation.
 * IManualAperture builds on it and adds percentage-based positions.
 */
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Interfaces.ResultEngine
{
    public interface IAperture : ISupportServerChange
    {
        bool IsEnabled { get; set; }
        ApertureShape Shape { get; set; }
        double CenterX { get; set; }
        double CenterY { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double Rotation { get; set; }
    }
}
