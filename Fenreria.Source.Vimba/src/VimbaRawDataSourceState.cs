/*
 * Defines four named values numbered 0 to 3 by order, so reordering them changes their integers.
 */
namespace Fenreria.Source.Vimba
{
    public enum VimbaRawDataSourceState
    {
        CURRENT_FRAME_FORMAT,

        LENS,
        GAMMA,
        VIDEOTRIGGERLEVEL
    }
}
