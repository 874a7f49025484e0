/*
 * Names the two orientations a palette can be laid out in.
 */
namespace Fenreria.BeamDisplay.UI
{
	internal enum PaletteLayout : int { Vertical, Horizontal };
}
