/*
 * Enumerates left and right placements against X, X2, Y and Y2, plus NONE.
 */
namespace Fenreria.BeamDisplay.UI
{
	public enum ZLabelPosition
	{
		LEFT_X = 0,
		RIGHT_X,
		LEFT_X2,
		RIGHT_X2,
		LEFT_Y,
		RIGHT_Y,
		LEFT_Y2,
		RIGHT_Y2,
		NONE
	}

}
