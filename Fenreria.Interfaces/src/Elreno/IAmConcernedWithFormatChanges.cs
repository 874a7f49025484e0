/*
 * Lets a holder be told, through a write-only flag, whether a frame format change is under way.
 */
namespace Fenreria.Interfaces.Elreno
{
    public interface IAmConcernedWithFormatChanges
    {
        bool FormatChanging { set; }
    }
}
