/*
 * Implements the Talnezo extra-control change callback. It turns each of its thirteen notification
 * methods into a .NET event on the same topic, so consumers subscribe only to the notifications
 * they need. Each event is raised with the sender alone and carries no new value, so handlers must
 * read any changed setting from elsewhere. An instance stores only a caller-chosen client name and
 * a fresh GUID key.
 */
using System;
using Fenreria.Interfaces.Events; 
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Forwards each Talnezo extra-control notification to whoever subscribed to the matching event.
    /// Every ...Changed method raises its event with the sender passed through unchanged.
    /// </summary>
    public class TalnezoExControlRouter : SingletonRefObject, ITalnezoExControlChange
    {
        /// <summary>
        /// A new GUID is made per instance, so two routers with the same client name still have
        /// distinct keys.
        /// </summary>
        private readonly string _uniqueKey;
        private readonly string _clientName;
    
        public string UniqueKey { get { return _uniqueKey; } }
        public string ClientName { get { return _clientName; } }

        /// <summary>
        /// All thirteen events share the Void_Object delegate, which is invoked with just the
        /// sender.
        /// </summary>
        public event Void_Object LowGainChange;
        public event Void_Object ADCVinChange;
        public event Void_Object ADCVrefChange;
        public event Void_Object VDETCOMChange;
        public event Void_Object TempOffsetChange;
        public event Void_Object CoolingTempChange;
        public event Void_Object TemperatureChange;
        public event Void_Object HorzInvertChange;
        public event Void_Object ContinuousIntegrationChange;
        public event Void_Object CorrectionChange;
        public event Void_Object NUCFileNameChange;
        public event Void_Object NUCFileRecentListChange;
        public event Void_Object NUCFileLoad;

        /// <summary>
        /// The name is stored as given and is not checked for null or empty.
        /// </summary>
        public TalnezoExControlRouter(string name)
        {
            _clientName = name;
            _uniqueKey = Guid.NewGuid().ToString();
        }
    
        public void LowGainChanged(object sender)
        {
            // With no subscribers the notification is dropped. Otherwise the handlers run
            // synchronously on the caller's thread in the order they subscribed, and the same
            // holds for every method below.
            if (LowGainChange != null)
            {
                LowGainChange(sender);
            }
        }
    
        public void ADCVinChanged(object sender)
        {
            if (ADCVinChange != null)
            {
                ADCVinChange(sender);
            }
        }
    
        public void ADCVrefChanged(object sender)
        {
            if (ADCVrefChange != null)
            {
                ADCVrefChange(sender);
            }
        }
    
        public void VDETCOMChanged(object sender)
        {
            if (VDETCOMChange != null)
            {
                VDETCOMChange(sender);
            }
        }
    
        public void TempOffsetChanged(object sender)
        {
            if (TempOffsetChange != null)
            {
                TempOffsetChange(sender);
            }
        }
    
        public void CoolingTempChanged(object sender)
        {
            if (CoolingTempChange != null)
            {
                CoolingTempChange(sender);
            }
        }
    
        public void TemperatureChanged(object sender)
        {
            if (TemperatureChange != null)
            {
                TemperatureChange(sender);
            }
        }
    
        public void HorzInvertChanged(object sender)
        {
            if (HorzInvertChange != null)
            {
                HorzInvertChange(sender);
            }
        }
    
        public void ContinuousIntegrationChanged(object sender)
        {
            if (ContinuousIntegrationChange != null)
            {
                ContinuousIntegrationChange(sender);
            }
        }
    
        public void CorrectionChanged(object sender)
        {
            if (CorrectionChange != null)
            {
                CorrectionChange(sender);
            }
        }
    
        public void NUCFileNameChanged(object sender)
        {
            if (NUCFileNameChange != null)
            {
                NUCFileNameChange(sender);
            }
        }
    
        public void NUCFileRecentListChanged(object sender)
        {
            if (NUCFileRecentListChange != null)
            {
                NUCFileRecentListChange(sender);
            }
        }

        public void NUCFileLoaded(object sender)
        {
            // "?.Invoke" gives the same drop-when-unsubscribed behaviour as the explicit checks
            // above.
            NUCFileLoad?.Invoke(sender);
        }
    }
}
