/*
 * Adds a settable MaxBinning bound to the shared binning contract.
 */
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGRBinning : IBinning, ISupportServerChange
{
    int MaxBinning { get; set; }
}
