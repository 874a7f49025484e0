/*
 * Declares one-way notifications for the two Hermite term counts; each passes only the sender and
 * returns at once to a remote caller.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IHermiteChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void NTermsChanged(object sender);
        [OneWay]
        void MTermsChanged(object sender);
    }
}
