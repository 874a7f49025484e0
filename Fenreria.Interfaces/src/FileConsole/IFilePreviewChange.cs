/*
 * One-way notifications for changes to IFilePreview's current, first and last frame indexes.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IFilePreviewChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void CurrentFrameIndexChanged(object sender);

        [OneWay]
        void FirstFrameIndexChanged(object sender);

        [OneWay]
        void LastFrameIndexChanged(object sender);
    }
}
