/*
 * Presents the capture processing settings for file playback as a fixed, read-only set, since none
 * of them has a setter or is assigned anywhere. Subscribers implementing ICaptureSettingsChange
 * register through AddCallback. EventRefresh pushes every setting's change notification to one
 * subscriber so it can read the values, which never change afterwards. Persistence stores and
 * restores nothing.
 */
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Configuration;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;


namespace Fenreria.Source.FileConsole
{
    public class FCCaptureSettings : SingletonRefObject,
                                     ICaptureSettings
    {
        #region Private data
        // Callbacks
        private ServerChangeCollection<ICaptureSettingsChange> _callbackImp;
        //Retained interfaces
        private ICoreLogicTrunk _trunk;
        #endregion Private data

        //Construction
        public FCCaptureSettings(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
            // The callback collection is also the lock object for AddCallback and RemoveCallback,
            // so a registration and a removal never interleave.
            _callbackImp = new ServerChangeCollection<ICaptureSettingsChange>();
           
        }


        #region ICaptureSettings Members

        // The playback holds no processing settings of its own, so each reads as unset.
        public int FramesSummed { get; }
        public int FramesAveraged { get; }
        public bool BadPixelCorrected { get; }
        /// <summary>
        /// Getter-only auto-properties that are never assigned keep their type defaults: the
        /// integers read 0, the booleans false, and Convolved the enum's zero value.
        /// </summary>
        public ConvolutionAlgorithm Convolved { get; }
        public bool Inverted { get; }
        public bool Clipped { get; }
        public bool UltracalSubtracted { get; }
        public bool ReferenceSubtracted { get; }
        public bool GainCorrected { get; }
        public int RealTimeRate { get; }

        #endregion

        #region ISupportServerChange Members

        /// <summary>
        /// Only subscribers that implement ICaptureSettingsChange are stored; any other
        /// IServerChange returns false and is not registered.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                if (callback is ICaptureSettingsChange)
                {
                    return _callbackImp.AddCallback(callback as ICaptureSettingsChange);
                }
                return false;
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                if (callback is ICaptureSettingsChange)
                {
                    return _callbackImp.RemoveCallback(callback as ICaptureSettingsChange);
                }
                return false;
            }
        }

        /// <summary>
        /// Notifies just the given subscriber, once per setting, so a new listener can read the
        /// state; it takes no lock and silently ignores callbacks of the wrong type.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is ICaptureSettingsChange)
            {
                ICaptureSettingsChange cb = callback as ICaptureSettingsChange;
                cb.BadPixelCorrectedChanged(this);
                cb.ClippedChanged(this);
                cb.ConvolvedChanged(this);
                cb.FramesAveragedChanged(this);
                cb.FramesSummedChanged(this);
                cb.GainCorrectedChanged(this);
                cb.InvertedChanged(this);
                cb.RealTimeRateChanged(this);
                cb.ReferenceSubtractedChanged(this);
                cb.UltracalSubtractedChanged(this);
            }
        }

        #endregion

        #region IPersistent Members

        /// <summary>
        /// With no settings held, the saved state is always an empty dictionary, and SetState
        /// discards whatever it receives.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var myDict = new PersistentStateDictionary();
            return myDict;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
        }

        #endregion
    }
}
