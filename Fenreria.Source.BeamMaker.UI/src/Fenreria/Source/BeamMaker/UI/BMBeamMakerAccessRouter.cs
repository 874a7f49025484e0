/*
 * Relays beam-maker access change notifications to whatever handlers have subscribed: each Changed
 * method raises the event with the same name stem and passes the sender through unchanged. An
 * owner attaches its handlers and then hands the instance to a trunk through AddCallback, as
 * BeamSizeVC does, so that calls into these methods reach the owner. Each instance also carries
 * the client name given at construction and a GUID string as its key.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;

namespace Fenreria.Source.BeamMaker.UI
{
    class BMBeamMakerAccessRouter :
         SingletonRefObject,
         IBeamMakerAccessChange
    {
        #region IBeamMakerAccessChange Members

        public event Void_Object ModeGeneratorOnChange;
        public event Void_Object BeamSizeOnChange;
        public event Void_Object FrameSizeOnChange;
        public event Void_Object FrameRateOnChange;
        public event Void_Object NoiseOnChange;
        public event Void_Object BeamLocationOnChange;
        public event Void_Object BeamArrayOnChange;
        public event Void_Object AutoZeroIntensityChange;


        #endregion

        #region IBeamMakerAccessChange Members


        /// <summary>
        /// The null test skips raising an event that has no subscribers. That lets any of these
        /// methods be called even when the owner listens to only some events, as BeamSizeVC listens
        /// only to BeamSizeOnChange.
        /// </summary>
        public void ModeGeneratorOnChanged(object sender)
        {
            if (ModeGeneratorOnChange != null)
            {
                ModeGeneratorOnChange(sender);
            }
        }

        public void BeamSizeOnChanged(object sender)
        {
            if (BeamSizeOnChange != null)
            {
                BeamSizeOnChange(sender);
            }
        }

        public void FrameSizeOnChanged(object sender)
        {
            if (FrameSizeOnChange != null)
            {
                FrameSizeOnChange(sender);
            }
        }

        public void FrameRateOnChanged(object sender)
        {
            if (FrameRateOnChange != null)
            {
                FrameRateOnChange(sender);
            }
        }

        public void NoiseOnChanged(object sender)
        {
            if (NoiseOnChange != null)
            {
                NoiseOnChange(sender);
            }
        }

        public void BeamLocationOnChanged(object sender)
        {
            if (BeamLocationOnChange != null)
            {
                BeamLocationOnChange(sender);
            }
        }

        public void BeamArrayOnChanged(object sender)
        {
            if (BeamArrayOnChange != null)
            {
                BeamArrayOnChange(sender);
            }
        }
        public void AutoZeroIntensityChanged(object sender)
        {
            if (AutoZeroIntensityChange != null)
            {
                AutoZeroIntensityChange(sender);
            }
        }
        #endregion

        private string _clientName;
        /// <summary>
        /// Initialized per instance, so every router gets its own key even when several share one
        /// client name.
        /// </summary>
        private string _uniqueKey = Guid.NewGuid().ToString();

        #region IUniqueKey Members

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion

        /// <summary>
        /// Only the client name is supplied; the key already exists from the field initializer.
        /// </summary>
        public BMBeamMakerAccessRouter( string name )
        {
            _clientName = name;
        }

        #region IRouterChange Members

        public string ClientName
        {
            get { return _clientName; }
        }

        #endregion

    }
} // End namespace
