/*
 * A region of interest given by offset, size and binning, and a format that adds write-only
 * maximum dimensions and the same region as percentages.
 */
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.DataSource
{
    public interface IROIBase
    {
        int XOffset { get; set; }
        int YOffset { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int Binning { get; set; }
    }
	public interface IROIFormat : IROIBase
	{
		int MaxWidth { set; }
		int MaxHeight { set; }

		double PercentWidth { get; set; }
		double PercentHeight { get; set; }
		double PercentXOffset { get; set; }
		double PercentYOffset { get; set; }
	}
}
