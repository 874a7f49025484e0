/*
 * Declares one asynchronous print operation; callers receive a task to await.
 */
using System.Threading.Tasks;

namespace Fenreria.Interfaces.Printing
{
    //Support printing
    public interface IPrint
    {
        Task Print();
    }
}
