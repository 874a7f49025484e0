/*
 * One-way notifications for processor setting changes, including summing, averaging, convolution,
 * subtractions, offset angle, compression axis and bad pixel marking.
 */
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{

    public interface IProcessorChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SummingChanged(object sender);

        [OneWay]
        void AveragingChanged(object sender);

        [OneWay]
        void ConvolutionChanged(object sender);

        [OneWay]
        void UltracalChanged(object sender);

        [OneWay]
        void ReferenceChanged(object sender);

        /// <summary>
        /// Shares its name with IUltracalChange.FiveFramesAveraged, so a class implementing both
        /// answers both with one public method unless it implements them explicitly.
        /// </summary>
        [OneWay]
        void FiveFramesAveraged(object sender);

        [OneWay]
        void OffsetAngleChanged(object sender);

        [OneWay]
        void CompressionAxisChanged(object sender);

        [OneWay]
        void BadPixelMarkingChanged(object sender);
    }
}
