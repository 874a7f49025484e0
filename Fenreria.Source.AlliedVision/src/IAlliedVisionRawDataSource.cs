/*
 * Combines three source contracts into one interface and adds read-only pixel scale values for X
 * and Y.
 */
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision
{
    public interface IAlliedVisionRawDataSource : IPleoraRawDataSource, IRawDataSource, ISupportServerChange
    {
        double PixelScaleXum { get; }

        double PixelScaleYum { get; }
    }
}
