/*
 * One OneWay callback for a changed translated results list, given the sender.
 */
using Fenreria.TreePattern.Interfaces;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ITranslatedResultsListChange : IServerChange
    {
        [OneWay]
        void TranslatedResultsListChanged(object sender);
    }
}
