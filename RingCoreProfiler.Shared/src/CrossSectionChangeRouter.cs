/*
 * Relays cross-section notifications. CrossSectionTrackingChanged and CrossSectionPositionChanged
 * each re-raise their matching event with the same arguments, and do nothing when no handler is
 * attached.
 */
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Windows;

namespace RingCoreProfiler.Shared
{
    public class CrossSectionChangeRouter : ICrossSectionChange
    {
        public event Void_PointDouble CrossSectionPositionChange;
        public event Void_Object CrossSectionTrackingChange;

        /// <summary>
        /// Generated once per instance, so UniqueKey stays fixed for this router and differs
        /// between routers.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();
        public void CrossSectionTrackingChanged(object sender)
        {
            CrossSectionTrackingChange?.Invoke(sender);
        }

        public void CrossSectionPositionChanged(Point location, double rotation)
        {
            CrossSectionPositionChange?.Invoke(location, rotation);
        }

        public string UniqueKey => _callbackKey;
    }
}
