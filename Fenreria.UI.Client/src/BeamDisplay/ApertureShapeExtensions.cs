using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.BeamDisplay
{
    public static class ApertureShapeExtensions
    {
        /// <summary>
        /// How the beam display draws an aperture of the shape: squares and rectangles as rectangles, circles and
        /// ellipses as ellipses.
        /// </summary>
        public static BeamDisplayApertureOverlayType ToDisplayApertureType(this ApertureShape shape) =>
            shape == ApertureShape.Circle || shape == ApertureShape.Ellipse ? BeamDisplayApertureOverlayType.Ellipse : BeamDisplayApertureOverlayType.Rectangle;
    }
}
