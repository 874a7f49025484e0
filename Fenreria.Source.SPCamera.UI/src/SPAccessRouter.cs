/*
 * Relays SP access change notifications to subscribers: whoever holds this object as a callback
 * calls one of its OnChanged methods, and each method raises the matching event with the same
 * sender, or does nothing when no handler is attached. Each instance keeps the client name it was
 * built with and gets a new GUID as its unique key, so several panels can register their own
 * router on one trunk.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.SP;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.SPCamera.UI
{
    public class SPAccessRouter : SingletonRefObject, ISPAccessChange, IServerChange, IUniqueKey, IRouterChange
    {
        private string _uniqueKey;

        private string _clientName;

        public string UniqueKey => _uniqueKey;

        public string ClientName => _clientName;

        public event Void_Object FrameFormatOnChange;

        public event Void_Object FrameRateOnChange;

        public event Void_Object EGBOnChange;

        public event Void_Object TriggerOnChange;

        public event Void_Object CaptureOnChange;

        public event Void_Object SPInfoOnChange;

        public event Void_Object SPFWInfoOnChange;

        public SPAccessRouter(string name)
        {
            _clientName = name;
            // A fresh GUID per instance, so two routers built with the same client name still have
            // distinct keys.
            _uniqueKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Every OnChanged method below follows this pattern: the sender is passed on unchanged,
        /// and subscribers such as SPCaptureUI cast it back to the interface they expect.
        /// </summary>
        public void FrameFormatOnChanged(object sender)
        {
            if (FrameFormatOnChange != null)
            {
                FrameFormatOnChange(sender);
            }
        }

        public void FrameRateOnChanged(object sender)
        {
            if (FrameRateOnChange != null)
            {
                FrameRateOnChange(sender);
            }
        }

        public void EGBOnChanged(object sender)
        {
            if (EGBOnChange != null)
            {
                EGBOnChange(sender);
            }
        }

        public void TriggerOnChanged(object sender)
        {
            if (TriggerOnChange != null)
            {
                TriggerOnChange(sender);
            }
        }

        public void CaptureOnChanged(object sender)
        {
            if (CaptureOnChange != null)
            {
                CaptureOnChange(sender);
            }
        }

        public void SPInfoOnChanged(object sender)
        {
            if (SPInfoOnChange != null)
            {
                SPInfoOnChange(sender);
            }
        }

        public void SPFWInfoOnChanged(object sender)
        {
            if (SPFWInfoOnChange != null)
            {
                SPFWInfoOnChange(sender);
            }
        }
    }
}
