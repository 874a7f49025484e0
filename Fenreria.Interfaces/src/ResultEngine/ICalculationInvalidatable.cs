/*
 * Two parameterless operations: InvalidateCalculations and Reset.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICalculationInvalidatable
    {
        void InvalidateCalculations();
        void Reset();
    }
}
