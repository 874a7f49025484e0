/*
 * Contract for building a result calculation per mode and signalling graph changes asynchronously.
 */
namespace EvsaLix.Results
{
	public interface ICalculationFactory
	{
		IResultCalculation CreateGraph(CalculationMode calculationMode);

		event AsyncEventHandler CalculationGraphChanged;
	}
}
