/*
 * Declares eight named constants, numbered zero to seven in declaration order.
 */
namespace Fenreria.Source.BeamMaker
{
    public enum FrameSetterState
    {
        WIDTH,
        HEIGHT,
        DATAENCODING,
        BINMODE,
        BINSIZEX,
        BINSIZEY,
        PIXELXSCALE,
        PIXELYSCALE
    }
}
