/*
 * OneWay callbacks, each given the sender, for changes to the power/energy quantifier and to beam
 * width, distance and divergence angle units.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ITranslatorStateChange : IServerChange
    {
        [OneWay]
        void PowerEnergyQuantifierChanged(object sender);
        [OneWay]
        void BeamWidthUnitsChanged(object sender);
        [OneWay]
        void DistanceUnitsChanged(object sender);
        [OneWay]
        void DivergenceAngleUnitsChanged(object sender);
    }
}
