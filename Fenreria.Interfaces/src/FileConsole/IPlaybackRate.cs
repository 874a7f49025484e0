/*
 * A playback frame rate with manual, throttle and continuous-loop switches, a timer to start and
 * stop, and Next to step.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IPlaybackRate : IFrameRate, IPersistent, ISupportServerChange
    {
        bool Manual { get; set; }
        bool Throttle { get; set; }
        bool LoopContinuously { get; set; }
        void StartTimer();
        void StopTimer();
        void Next();
    }
}
