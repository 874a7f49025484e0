/*
 * One-way notification that the SetupEGB status changed; the sender is passed.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISetupEGBChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SetupEGBStatusChange(object sender);
    }
}
