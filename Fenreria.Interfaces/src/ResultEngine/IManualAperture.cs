/*
 * An aperture that is also a limit and a frame receiver, adding percentage forms of its center and
 * size, plus Reset. SupressEvents pairs with UnsupressEvents, whose firePending flag chooses
 * whether events held back in the meantime are raised.
 */
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManualAperture : IAperture, ILimit, IReceiveFrames
    {
        double CenterXPercent { get; set; }
        double CenterYPercent { get; set; }
        double WidthPercent { get; set; }
        double HeightPercent { get; set; }
        void SupressEvents();
        void UnsupressEvents(bool firePending);
        void Reset();
    }
}
