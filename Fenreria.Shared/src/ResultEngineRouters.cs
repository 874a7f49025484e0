/*
 * Two routers relay result-engine notifications. CursorChangeRouter covers cursor position,
 * tracking, data, zoom-to-cursor and profile display, and EnergyMonitorChangeRouter covers power
 * or energy, source and state. Neither derives from SingletonRefObject: each only implements its
 * change interface and IServerChange, and holds a GUID key made when the instance is created.
 * Every notify method raises its event synchronously and does nothing without subscribers.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class CursorChangeRouter :
        ICursorChange,
        IServerChange
    {
        public event Void_PointDouble CursorPositionChange;
        /// <summary>
        /// Passes the cursor's location as a WPF Point and its rotation as a double straight to
        /// handlers; no units or range are checked here, so whatever the caller sends arrives
        /// unchanged.
        /// </summary>
        public void CursorPositionChanged(Point location, double rotation)
        {
            if (CursorPositionChange != null)
            {
                CursorPositionChange(location, rotation);
            }
        }

        public event Void_Object CursorTrackingChange;
        public void CursorTrackingChanged(object sender)
        {
            if (CursorTrackingChange != null)
            {
                CursorTrackingChange(sender);
            }
        }

        public event Void_Object DataChange;
        /// <summary>
        /// DataChange is raised only from here; moving the cursor does not raise it.
        /// </summary>
        public void DataChanged(object sender)
        {
            if (DataChange != null)
            {
                DataChange(sender);
            }
        }

        public event Void_Object ZoomToCursorChange;
        public void ZoomToCursorChanged(object sender)
        {
            if (ZoomToCursorChange != null)
            {
                ZoomToCursorChange(sender);
            }
        }

        public event Void_Object ShowProfilesChange;
        public void ShowProfilesChanged(object sender)
        {
            if (ShowProfilesChange != null)
            {
                ShowProfilesChange(sender);
            }
        }

        public event Void_Object ShowRefProfilesChange;
        public void ShowRefProfilesChanged(object sender)
        {
            if (ShowRefProfilesChange != null)
            {
                ShowRefProfilesChange(sender);
            }
        }

        /// <summary>
        /// Declared after the events but initialized when the object is constructed, before any
        /// notify method can run.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();
        public string UniqueKey => _callbackKey;
    }

    public class EnergyMonitorChangeRouter :
        IEnergyMonitorChange,
        IServerChange
    {
        public event Void_Object PowerEnergyChange;
        /// <summary>
        /// Each energy-monitor notification is separate, so calling one never raises the others.
        /// </summary>
        public void PowerEnergyChanged(object sender)
        {
            if (PowerEnergyChange != null)
            {
                PowerEnergyChange(sender);
            }
        }

        public event Void_Object SourceChange;
        public void SourceChanged(object sender)
        {
            if (SourceChange != null)
            {
                SourceChange(sender);
            }
        }

        public event Void_Object StateChange;
        public void StateChanged(object sender)
        {
            if (StateChange != null)
            {
                StateChange(sender);
            }
        }

        private readonly string _callbackKey = Guid.NewGuid().ToString();
        public string UniqueKey => _callbackKey;
    }
}
