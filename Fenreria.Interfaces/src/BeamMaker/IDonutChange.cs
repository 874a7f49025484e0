/*
 * Declares a single one-way notification that Thin changed; the caller does not wait for the
 * receiver and gets no result back.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IDonutChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void ThinChanged(object sender);
    }
}
