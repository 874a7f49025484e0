/*
 * Receives capture-change callbacks from core logic and forwards each one as the matching event,
 * with the same sender. A call does nothing when no handler is attached. UniqueKey is a GUID
 * string created once for each instance.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;

namespace Fenreria.Capture.UI
{
    public class CaptureRouter : ICaptureChange
    {
        #region Capture Changes
        public event Void_Object PriorityChange;
        public event Void_Object NumToProcessChange;
        public event Void_Object DistributeFrameFinish;

        #endregion Capture Changes

        #region change methods from core logic
        public void PriorityChanged(object sender)
        {
            PriorityChange?.Invoke(sender);
        }
        public void NumToProcessChanged(object sender)
        {
            NumToProcessChange?.Invoke(sender);
        }

        public void DistributeFrameFinished(object sender)
        {
            DistributeFrameFinish?.Invoke(sender);
        }

        #endregion change methods from core logic

        /// <summary>
        /// Set at construction, so the key stays the same for the router's lifetime.
        /// </summary>
        private string _uniqueID = Guid.NewGuid().ToString();

        public CaptureRouter(){ }

        #region IUniqueKey Members
        public string UniqueKey => _uniqueID;
        #endregion IUniqueKey Members
    }


}
