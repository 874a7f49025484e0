/*
 * Declares three one-way notifications named after the ILaguerre properties LTerms, PTerms and
 * ModeType; each passes the sender and the caller does not wait.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface ILaguerreChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void LTermsChanged(object sender);
        [OneWay]
        void PTermsChanged(object sender);
        [OneWay]
        void ModeTypeChanged(object sender);
    }
}
