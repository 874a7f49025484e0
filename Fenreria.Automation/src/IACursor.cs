/*
 * The cursor adds rotation and a read-only on-axis flag to the crosshair members.
 */
namespace Fenreria.Automation
{
     public interface IACursor : IACrosshair
    {
        double Rotation { get; set; }
        bool OnAxis { get; }
    }
}
