/*
 * Names the states of the results window manager and of a results window in two enums, each
 * numbered from 0 by position.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultsWindowManagerStateNames
    {
        RESULTS,
        RESULTGROUPS
    }

    public enum ResultsWindowStateNames
    {
        RESULT_WINDOW_MANAGER,
        HEIGHT,
        WIDTH,
        CELL_WIDTHS,
        CELL_VISIBILITY,
        DISPLAY_OPTIONS
    }
}
