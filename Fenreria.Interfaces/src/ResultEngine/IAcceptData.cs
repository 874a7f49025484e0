/*
 * Exposes a settable int array; ILineCollection and IScanLine both take their data through it.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IAcceptData
    {
        int[] Data { get; set; }

    }
}
