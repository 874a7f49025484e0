/*
 * Controls a histogram view through auto-scale, separate X and Y zoom, up and down pan steps and a
 * reset of pan and zoom.
 */
namespace Fenreria.Interfaces.Charts
{
    public interface IHistogramViewModel
    {
        bool AutoScale { get; set; }
        double XZoom { get; set; }
        double YZoom { get; set; }
        void PanUp();
        void PanDown();
        void ResetPanZoom();
    }
}
