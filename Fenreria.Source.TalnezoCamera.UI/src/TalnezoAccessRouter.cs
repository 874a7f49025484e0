/*
 * Relays camera-access change notifications to in-process subscribers. Each ...OnChanged method is
 * an entry point that raises the event of the same name, passing the sender through unchanged.
 * Panels attach handlers only to the events they care about and register the router with a trunk
 * through AddCallback, so one router per panel can carry any of the nine notifications. Each
 * instance also holds a client name and a freshly generated key, read back through ClientName and
 * UniqueKey.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern.Interfaces;
using Fenreria.TreePattern;
using System;

namespace Fenreria.Source.TalnezoCamera.UI
{
    public class TalnezoAccessRouter : SingletonRefObject, ITalnezoAccessChange, IServerChange, IUniqueKey, IRouterChange
    {
        #region ITalnezoAccessChange Members

        public event Void_Object FrameFormatOnChange;
        public event Void_Object FrameRateOnChange;
        public event Void_Object EGBOnChange;
        public event Void_Object TriggerOnChange;
        public event Void_Object CaptureOnChange;
        public event Void_Object TalnezoInfoOnChange;
        public event Void_Object TalnezoFWInfoOnChange;
        public event Void_Object TalnezoCoolingOnChange;
        public event Void_Object TalnezoCorrectionOnChange;

        #endregion

        #region ITalnezoAccessChange Router Members

        /// <summary>
        /// Every OnChanged method follows this pattern. With no handler attached the call does
        /// nothing; otherwise the handlers run synchronously on the caller's thread and receive the
        /// same sender.
        /// </summary>
        public void FrameFormatOnChanged(object sender)
        {
            if (FrameFormatOnChange != null)
                FrameFormatOnChange(sender);
        }

        public void FrameRateOnChanged(object sender)
        {
            if (FrameRateOnChange != null)
                FrameRateOnChange(sender);
        }

        public void EGBOnChanged(object sender)
        {
            if (EGBOnChange != null)
                EGBOnChange(sender);
        }

        public void TriggerOnChanged(object sender)
        {
            if (TriggerOnChange != null)
                TriggerOnChange(sender);
        }

        public void CaptureOnChanged(object sender)
        {
            if (CaptureOnChange != null)
                CaptureOnChange(sender);
        }

        public void TalnezoInfoOnChanged(object sender)
        {
            if (TalnezoInfoOnChange != null)
                TalnezoInfoOnChange(sender);
        }

        public void TalnezoFWInfoOnChanged(object sender)
        {
            if (TalnezoFWInfoOnChange != null)
                TalnezoFWInfoOnChange(sender);
        }

        public void TalnezoCoolingOnChanged(object sender)
        {
            if (TalnezoCoolingOnChange != null)
                TalnezoCoolingOnChange(sender);
        }

        public void TalnezoCorrectionOnChanged(object sender)
        {
            if (TalnezoCorrectionOnChange != null)
                TalnezoCorrectionOnChange(sender);
        }
        #endregion

        private string _uniqueKey;
        public string UniqueKey { get { return _uniqueKey; } }

        private string _clientName;
        public string ClientName { get { return _clientName; } }

        /// <summary>
        /// The key comes from a new GUID on each construction, so two routers built with the same
        /// client name, such as two panels both passing "TalnezoCaptureUI", still report different
        /// UniqueKey values.
        /// </summary>
        public TalnezoAccessRouter(string name)
        {
            _clientName = name;
            _uniqueKey = Guid.NewGuid().ToString();
        }
    }
}
