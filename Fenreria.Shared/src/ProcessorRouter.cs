/*
 * Relays processing-setting notifications such as summing, averaging, convolution, reference,
 * offset angle, compression axis and bad-pixel marking. Each notify method raises its matching
 * event synchronously with the sender it was given. Unlike most routers here, it does not derive
 * from SingletonRefObject and only implements the change interfaces. The notifications are
 * independent: none of them triggers another, and they may be called in any order.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class ProcessorRouter :
        IProcessorChange,
        IServerChange
    {
        /// <summary>
        /// Generated per instance, so two ProcessorRouter objects never share a UniqueKey.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object SummingChange;
        /// <summary>
        /// If a handler throws, the exception reaches the caller of SummingChanged and later
        /// handlers in the invocation list do not run; the same holds for every notify method in
        /// this class.
        /// </summary>
        public void SummingChanged(object sender)
        {
            if (SummingChange != null)
            {
                SummingChange(sender);
            }
        }

        public event Void_Object AveragingChange;
        public void AveragingChanged(object sender)
        {
            if (AveragingChange != null)
            {
                AveragingChange(sender);
            }
        }

        public event Void_Object ConvolutionChange;
        public void ConvolutionChanged(object sender)
        {
            if (ConvolutionChange != null)
            {
                ConvolutionChange(sender);
            }
        }

        public event Void_Object UltracalChange;
        public void UltracalChanged(object sender)
        {
            if (UltracalChange != null)
            {
                UltracalChange(sender);
            }
        }

        public event Void_Object ReferenceChange;
        public void ReferenceChanged(object sender)
        {
            if (ReferenceChange != null)
            {
                ReferenceChange(sender);
            }
        }

        /// <summary>
        /// This event name does not follow the ...Change pattern used elsewhere in the class, so
        /// subscribers must hook FiveFrames to hear FiveFramesAveraged calls.
        /// </summary>
        public event Void_Object FiveFrames;

        public void FiveFramesAveraged(object sender)
        {
            if (FiveFrames != null)
            {
                FiveFrames(sender);
            }
        }

        public event Void_Object OffsetAngleChange;

        public void OffsetAngleChanged(object sender)
        {
            if (OffsetAngleChange != null)
            {
                OffsetAngleChange(sender);
            }
        }

        public event Void_Object CompressionAxisChange;
        public void CompressionAxisChanged(object sender)
        {
            if (CompressionAxisChange != null)
            {
                CompressionAxisChange(sender);
            }
        }

        public event Void_Object BadPixelMarkingChange;
        public void BadPixelMarkingChanged(object sender)
        {
            if (BadPixelMarkingChange != null)
            {
                BadPixelMarkingChange(sender);
            }
        }
    }
}
