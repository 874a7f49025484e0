/*
 * Turns benchmarking on or off and runs it over all results, over one group, or over one named
 * result. Save takes a directory path and returns a bool.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICalculationBenchmarks
    {
        bool Enabled { get; set; }
        bool Save(string dirPath);
        void BenchmarkAllResults();
        void BenchmarkResultGroup(string groupName);
        void BenchmarkResult(string resultName);
    }
}
