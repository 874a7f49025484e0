/*
 * Declares one-way notifications for NoiseDB, NoiseType and OffsetDC; StdDevNoise and
 * SupportedNoiseTypes of INoise have no notification here.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface INoiseChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void NoiseDBChanged(object sender);
        [OneWay]
        void NoiseTypeChanged(object sender);
        [OneWay]
        void OffsetDCChanged(object sender);
    }
}
