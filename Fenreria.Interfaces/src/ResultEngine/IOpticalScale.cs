/*
 * A settable optical scale value and enable flag; OpticalScaleState names the same two entries.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOpticalScale : ISupportServerChange
    {
        double ScaleValue { get; set; }
        bool Enabled { get; set; }
    }
}
