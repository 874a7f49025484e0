/*
 * One-way notifications, one for each IFileConsoleAccess switch, passing the sender; adding a
 * switch there calls for a callback here.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IFileConsoleAccessChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void CaptureSettingsOnChanged(object sender);

        [OneWay]
        void FilePreviewOnChanged(object sender);

        [OneWay]
        void PlaybackFileOnChanged(object sender);

        [OneWay]
        void PlaybackRateOnChanged(object sender);
    }
}
