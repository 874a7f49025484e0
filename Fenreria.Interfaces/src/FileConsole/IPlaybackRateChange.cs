/*
 * Playback-settings callbacks that add one-way notices for the real-time-rate and
 * loop-continuously flags to the inherited frame-rate and server-change callbacks.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IPlaybackRateChange : IFrameRateChange, IServerChange, IUniqueKey
    {
        [OneWay]
        void UseRealTimeRateChanged(object sender);

        [OneWay]
        void LoopContinuouslyChanged(object sender);
    }
}
