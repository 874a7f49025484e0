/*
 * Groups routers for camera and raw-data-source notifications: trigger rate and method, chopper,
 * pulsed lock-in, device arrival and removal, calibration, die mode, information, test mode,
 * voltages, licensing, and the source's own online and frame-format state. Each router raises its
 * events synchronously on the calling thread when its notify method is called, and skips the call
 * when nothing is subscribed. The routers that also implement IRouterChange take a client name in
 * their constructor and expose it as ClientName beside a per-instance GUID UniqueKey; the others
 * take no name. No router keeps any value besides these two strings.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class TriggerRateRouter :
        SingletonRefObject,
        ITriggerRateChange,
        IServerChange, IRouterChange
    {
        /// <summary>
        /// Holds the GUID returned as UniqueKey. It is generated independently of the client name,
        /// so two routers built with the same name still have different keys.
        /// </summary>
        private readonly string _callbackKey;
        /// <summary>
        /// Stored as given with no check, so a null or empty name is kept and returned by
        /// ClientName.
        /// </summary>
        private readonly string _clientName;

        public event Void_Object TriggerRateChange;

        /// <summary>
        /// Both fields are set here and are readonly, so a router's name and key are fixed once it
        /// is constructed.
        /// </summary>
        public TriggerRateRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The sender is forwarded as is; the router neither inspects nor stores it, so each call
        /// is a pure pass-through.
        /// </summary>
        public void TriggerRateChanged(object sender)
        {
            if (TriggerRateChange != null)
            {
                TriggerRateChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    public class TriggerMethodRouter :
        SingletonRefObject,
        ITriggerMethodChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public event Void_Object TriggerMethodChange;

        public TriggerMethodRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void TriggerMethodChanged(object sender)
        {
            if (TriggerMethodChange != null)
            {
                TriggerMethodChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    /// <summary>
    /// The two chopper events are independent: ChopRateChanged never raises ChopSyncChange and
    /// ChopSyncChanged never raises ChopRateChange, so a handler that needs both must subscribe to
    /// both.
    /// </summary>
    public class ChopperChangeRouter :
        SingletonRefObject,
        IChopperChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public event Void_Object ChopRateChange;
        public event Void_Object ChopSyncChange;

        public ChopperChangeRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void ChopSyncChanged(object sender)
        {
            if (ChopSyncChange != null)
            {
                ChopSyncChange(sender);
            }
        }

        public void ChopRateChanged(object sender)
        {
            if (ChopRateChange != null)
            {
                ChopRateChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    /// <summary>
    /// As with the chopper router, LockinChanged and LockinPeriodChanged each raise only their own
    /// event.
    /// </summary>
    public class PulsedChangeRouter :
        SingletonRefObject,
        IPulsedChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;
        public event Void_Object LockinChange;
        public event Void_Object LockinPeriodChange;

        public PulsedChangeRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void LockinChanged(object sender)
        {
            if (LockinChange != null)
            {
                LockinChange(sender);
            }
        }

        public void LockinPeriodChanged(object sender)
        {
            if (LockinPeriodChange != null)
            {
                LockinPeriodChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    /// <summary>
    /// Unlike the object-based routers, its events carry a serial-number string, so handlers learn
    /// which device arrived or left rather than who sent the notice.
    /// </summary>
    public class DeviceChangeRouter :
        SingletonRefObject,
        IPyrocamIIIDeviceChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;
        public event Void_String DeviceArrive;
        public event Void_String DeviceRemove;

        public DeviceChangeRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// The serial number is passed on unchecked, so a null or empty value reaches handlers as
        /// it is.
        /// </summary>
        public void DeviceArrived(string serialNumber)
        {
            if (DeviceArrive != null)
            {
                DeviceArrive(serialNumber);
            }
        }

        /// <summary>
        /// Removal is a separate event from arrival, so a subscriber that only hooks DeviceArrive
        /// never hears of removals.
        /// </summary>
        public void DeviceRemoved(string serialNumber)
        {
            if (DeviceRemove != null)
            {
                DeviceRemove(serialNumber);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    public class CalibrateChangeRouter :
        SingletonRefObject,
        IPyrocamIIICalibrateChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;
        public event Void_Object CalibrateChange;

        public CalibrateChangeRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void CalibrateChanged(object sender)
        {
            if (CalibrateChange != null)
            {
                CalibrateChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }

    /// <summary>
    /// Takes no client name and does not implement IRouterChange, so only its UniqueKey identifies
    /// it.
    /// </summary>
    public class PyrocamIVDieModeRouter :
        SingletonRefObject,
        IPyrocamIVDieModeChange,
        IServerChange
    {
        private readonly string _callbackKey;
        public event Void_Object PyrocamIVDieModeChange;

        public PyrocamIVDieModeRouter()
        {
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void DieModeChanged(object sender)
        {
            if (PyrocamIVDieModeChange != null)
            {
                PyrocamIVDieModeChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
    }

    /// <summary>
    /// Its key is made by a field initializer rather than a constructor, with the same effect: one
    /// new GUID per instance.
    /// </summary>
    public class PyrocamIVInfoChangedRouter :
         SingletonRefObject,
        IPyrocamIVInfoChange,
        IServerChange

    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object InformationChange;

        public void InformationChanged(object sender)
        {
            if (InformationChange != null)
            {
                InformationChange(sender);
            }
        }
    }

    public class PyrocamIVTestModeRouter :
        SingletonRefObject,
        IPyrocamIVTestModeChange,
        IServerChange
    {
        private readonly string _callbackKey;
        public event Void_Object PyrocamIVTestModeChange;

        public PyrocamIVTestModeRouter()
        {
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void TestModeChanged(object sender)
        {
            if (PyrocamIVTestModeChange != null)
            {
                PyrocamIVTestModeChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
    }

    /// <summary>
    /// VTestChange and VResetChange are raised only by their own notify methods; neither call
    /// triggers the other.
    /// </summary>
    public class PyrocamIVVoltageChangeRouter :
        SingletonRefObject,
        IVoltageChange,
        IServerChange
    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object VTestChange;

        public event Void_Object VResetChange;

        public void VResetChanged(object sender)
        {
            if (VResetChange != null)
            {
                VResetChange(sender);
            }
        }

        public void VTestChanged(object sender)
        {
            if (VTestChange != null)
            {
                VTestChange(sender);
            }
        }
    }

    /// <summary>
    /// Raises CameraLicenseChange with the caller's sender; like the other unnamed routers, it
    /// exposes no ClientName.
    /// </summary>
    public class RawDataSourceLicenseRouter :
        SingletonRefObject,
        IRawDataSourceLicenseChange,
        IServerChange
    {
        private readonly string _callbackKey;
        public event Void_Object CameraLicenseChange;

        public RawDataSourceLicenseRouter()
        {
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void CameraLicenseChanged(object sender)
        {
            if (CameraLicenseChange != null)
            {
                CameraLicenseChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
    }

    /// <summary>
    /// Carries the raw data source's online state and frame-format notifications. The frame-format
    /// events come in pre, main and post variants, but the router does not order them itself: each
    /// fires only when its own method is called. Any pre-change, change, post-change sequence
    /// therefore depends on the caller invoking FrameFormatPreChanged, FrameFormatChanged and
    /// FrameFormatPostChanged in that order.
    /// </summary>
    public class RawDataSourceRouter :
        SingletonRefObject,
        IRawDataSourceChange,
        IServerChange, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public event Void_Object CameraOnlineChange;
        public event Void_Object FrameFormatPreChange;
        public event Void_Object FrameFormatChange;
        public event Void_Object FrameFormatPostChange;
        public event Void_Object SupportedFrameFormatsChange;

        public RawDataSourceRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void CameraOnlineChanged(object sender)
        {
            if (CameraOnlineChange != null)
            {
                CameraOnlineChange(sender);
            }
        }

        /// <summary>
        /// Handlers run synchronously, so all of them have returned before this call does, and a
        /// caller can rely on that before applying the format change.
        /// </summary>
        public void FrameFormatPreChanged(object sender)
        {
            if (FrameFormatPreChange != null)
            {
                FrameFormatPreChange(sender);
            }
        }

        public void FrameFormatChanged(object sender)
        {
            if (FrameFormatChange != null)
            {
                FrameFormatChange(sender);
            }
        }

        /// <summary>
        /// Likewise returns only after every handler has returned, so the caller knows subscribers
        /// have seen the completed change.
        /// </summary>
        public void FrameFormatPostChanged(object sender)
        {
            if (FrameFormatPostChange != null)
            {
                FrameFormatPostChange(sender);
            }
        }

        /// <summary>
        /// Reports that the list of supported formats changed, which is separate from a change of
        /// the current format.
        /// </summary>
        public void SupportedFrameFormatsChanged(object sender)
        {
            if (SupportedFrameFormatsChange != null)
            {
                SupportedFrameFormatsChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }
}
