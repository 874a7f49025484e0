/*
 * Exposes a read-only ParentCalculation, typed as ICalculation.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICalculationParentable
    {
        ICalculation ParentCalculation { get; }

    }
}
