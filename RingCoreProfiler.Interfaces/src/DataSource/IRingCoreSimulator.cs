/*
 * Declares a simulator with three nullable settings (noise distribution, noise level and
 * intensity) and a change listener with one callback per setting.
 */
using Fenreria.Interfaces.BeamMaker;
using Fenreria.TreePattern.Interfaces;

namespace RingCoreProfiler.Interfaces.DataSource
{
    public interface IRingCoreSimulatorChange : IServerChange, IUniqueKey
    {
        void NoiseChanged(object sender);
        void NoiseTypeChanged(object sender);
        void IntensityChanged(object sender);
    }

    public interface IRingCoreSimulator : ISupportServerChange
    {
        NoiseDistribution? NoiseType { get; set; }
        double? Noise { get; set; }
        double? Intensity { get; set; }
    }
}
