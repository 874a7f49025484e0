/*
 * Holds a caustic simulator's settings as read-write numbers, from Z0, W0 and ZLoc through angles,
 * intensity, power, ellipticity, astigmatism, DxDz, DyDz and twist rate to pixel scale, and
 * reports frame width and height as read-only.
 */
namespace Fenreria.Interfaces.CausticSimulator
{
    using Fenreria.TreePattern.Interfaces;

    public interface ICausticSimulator: ISupportServerChange
    {
        double Z0 { get; set; }
        double W0 { get; set; }
        double ZLoc { get; set; }
        double ThetaX { get; set; }
        double ThetaY { get; set; }
        double Intensity { get; set; }
        double BeamPower { get; set; }
        double BeamAngle { get; set; }
        double Ellipticity { get; set; }
        /// <summary>
        /// The centroid is set as int, while every other settable member is a double.
        /// </summary>
        int CentroidX { get; set; }
        int CentroidY { get; set; }
        double Astigmatism { get; set; }
        double DxDz { get; set; }
        double DyDz { get; set; }
        double TwistRate { get; set; }
        double PixelScaleUm { get; set; }

        int FrameWidth { get; }
        int FrameHeight { get; }
    }
}
