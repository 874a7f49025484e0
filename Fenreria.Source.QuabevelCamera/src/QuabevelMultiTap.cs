using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.QuabevelCamera.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera
{
    /// <summary>
    /// The camera's multi-tap read-out (MULTITAP): a camera that offers more than one tap
    /// configuration reads its sensor out through two taps while multi-tap is on, and through one
    /// while it is off. The capture stamps the state on each frame; the user interface switches it
    /// while it is enabled.
    /// </summary>
    public class QuabevelMultiTap : SingletonRefObject, IQuabevelMultiTap
    {
        private readonly ICoreLogicTrunk _trunk;
        private readonly ServerChangeCollection<IMultiTapChange> _callbacks = new ServerChangeCollection<IMultiTapChange>();
        private bool _enabled = true;

        public QuabevelMultiTap(ICoreLogicTrunk trunk)
        {
            _trunk = trunk ?? throw new ArgumentNullException(nameof(trunk));
        }

        private IQuabevelAPI API => (IQuabevelAPI)_trunk.GetInterfaceX("LUCAM_CAMERA_API");

        public bool MultiTapSupported
        {
            get
            {
                try
                {
                    var range = API.LucamPropertyRange(LucamCameraProperties.LUCAM_PROP_TAP_CONFIGURATION);
                    // Multi-tap counts as supported when the camera's largest tap configuration is
                    // above the single-tap value.
                    return range.max > (double)QuabevelCameraAPI.TapConfiguration.TAP_CONFIGURATION_SINGLE;
                }
                catch (LucamAPIException)
                {
                    return false;
                }
            }
        }

        public bool MultiTapEnabled
        {
            // _enabled starts true, but the switch is reported enabled only while the camera
            // supports it.
            get => _enabled && MultiTapSupported;
            set
            {
                _enabled = value;
                // The event fires on every set, even when the value is unchanged.
                _callbacks.CallAll(cb => cb.MultiTapEnabledChanged(this));
            }
        }

        public bool MultiTap
        {
            // Any tap configuration other than single reads as multi-tap on.
            get => MultiTapSupported
                   && API.LucamGetProperty(LucamCameraProperties.LUCAM_PROP_TAP_CONFIGURATION) != (double)QuabevelCameraAPI.TapConfiguration.TAP_CONFIGURATION_SINGLE;
            set
            {
                // When the switch is disabled, or the value is already in place, the call does
                // nothing and fires no event.
                if (!MultiTapEnabled || value == MultiTap)
                {
                    return;
                }

                // Only two states are written: true selects dual, false selects single.
                var taps = value ? QuabevelCameraAPI.TapConfiguration.TAP_CONFIGURATION_DUAL : QuabevelCameraAPI.TapConfiguration.TAP_CONFIGURATION_SINGLE;
                if (!API.LucamSetProperty(LucamCameraProperties.LUCAM_PROP_TAP_CONFIGURATION, (float)taps, LucamCameraPropFlags.None))
                {
                    throw new LucamAPIException("QuabevelMultiTap was unable to set the tap configuration " + taps);
                }

                // The event fires only after the camera has accepted the new configuration.
                _callbacks.CallAll(cb => cb.MultiTapChanged(this));
            }
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IMultiTapChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IMultiTapChange);

        public void EventRefresh(IServerChange callback)
        {
            if (callback is IMultiTapChange change)
            {
                change.MultiTapEnabledChanged(this);
                change.MultiTapChanged(this);
            }
        }

        public IPersistentStateDictionary GetState()
        {
            // The live camera value is saved, which is false on a camera without multi-tap
            // support.
            return new PersistentStateDictionary { ["MULTITAP"] = MultiTap };
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes != null && nodes.ContainsKey("MULTITAP"))
            {
                // Restoring goes through the setter, so it is skipped when disabled. A value that
                // is not a bool throws InvalidCastException.
                MultiTap = (bool)nodes["MULTITAP"];
            }
        }
    }
}
