/*
 * A beam layer is built into a frame from settings, read back as r and i at each pixel, and
 * carries a dirty flag.
 */
using Fenreria.TreePattern.Interfaces;
using System.Windows;

namespace Fenreria.Interfaces.BeamMaker
{
    public interface IBeamLayer
    {
        void BuildBeam(BeamMakerSettings settings, ref IRawFrame frame);
        void GetFrameValue(int x, int y, out double r, out double i);
        bool BeamIsDirty { get; set; }
    }
}
