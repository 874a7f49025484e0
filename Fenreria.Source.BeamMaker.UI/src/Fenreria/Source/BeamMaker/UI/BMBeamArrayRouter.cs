/*
 * Relays change notices for a beam array's centroid shift, grid size and offset. A caller invokes
 * one of the Changed methods, which passes its sender on to whoever has subscribed to one event.
 * If nothing is subscribed, the call does nothing. Each instance draws its own GUID string as
 * UniqueKey.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public class BMBeamArrayRouter : SingletonRefObject, IBeamArrayChange, IUniqueKey
    {
        /// <summary>
        /// This is set when the object is created, so separate router instances report different
        /// keys.
        /// </summary>
        private string _callbackKey = Guid.NewGuid().ToString();
        public string UniqueKey => _callbackKey;

        public event Void_Object CentroidDeltaXChange;

        public void CentroidDeltaXChanged(object sender)
        {
            // An event with no handlers is null, and invoking it would throw
            // NullReferenceException, so the check turns an unobserved change into a no-op.
            if (CentroidDeltaXChange != null)
                CentroidDeltaXChange(sender);
        }

        public event Void_Object CentroidDeltaYChange;

        public void CentroidDeltaYChanged(object sender)
        {
            if (CentroidDeltaYChange != null)
                CentroidDeltaYChange(sender);
        }

        public event Void_Object MRowsChange;

        public void MRowsChanged(object sender)
        {
            if (MRowsChange != null)
                MRowsChange(sender);
        }

        public event Void_Object NRowsChange;

        public void NColsChanged(object sender)
        {
            if (NRowsChange != null)
                NRowsChange(sender);
        }


        public event Void_Object OffsetXChange;

        public void OffsetXChanged(object sender)
        {
            if (OffsetXChange != null)
                OffsetXChange(sender);
        }

        public event Void_Object OffsetYChange;

        public void OffsetYChanged(object sender)
        {
            if (OffsetYChange != null)
                OffsetYChange(sender);
        }
    }
}
