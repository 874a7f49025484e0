/*
 * One-way notifications, one for each ICaptureSettings property, each passing the sender; a new
 * property there needs its matching callback here to keep the pairing.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface ICaptureSettingsChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void FramesSummedChanged(object sender);

        [OneWay]
        void FramesAveragedChanged(object sender);

        [OneWay]
        void BadPixelCorrectedChanged(object sender);

        [OneWay]
        void ConvolvedChanged(object sender);

        [OneWay]
        void InvertedChanged(object sender);

        [OneWay]
        void ClippedChanged(object sender);

        [OneWay]
        void UltracalSubtractedChanged(object sender);

        [OneWay]
        void ReferenceSubtractedChanged(object sender);

        [OneWay]
        void GainCorrectedChanged(object sender);

        [OneWay]
        void RealTimeRateChanged(object sender);
    }
}
