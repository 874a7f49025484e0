/*
 * Enumerations for color display choices, numbered from zero, and a color display router state.
 */
namespace Fenreria.BeamDisplay
{
	public enum ColorDisplayOptions
	{
		NONE = 0,
		COLOR_BAR = 1,
		COLOR_LEVELS = 2
	}

	public enum ColorDisplayRouterState
	{
		DISPLAY_SETTING
	}
}
