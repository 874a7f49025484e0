/*
 * Callbacks marking the start and the finish of result processing, each given the sender.
 */
using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultProcessingChange : IServerChange
    {
        void ProcessingStarted(object sender);
        void ProcessingFinished(object sender);
    }
}
