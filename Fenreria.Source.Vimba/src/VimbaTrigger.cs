/*
 * Controls the external trigger input of a Vimba camera through the API's TriggerMode and
 * TriggerSource features. The constructor fixes activation to the rising edge and the selector to
 * FrameStart. TriggerIn and SetState both go through TriggerMode, whose getter reads the camera
 * each time and whose setter writes both features and then notifies registered callbacks. Delay,
 * polarity and trigger output have fixed values, and their setters do nothing.
 */
using System;

using EvsaLix.Configuration;
using EvsaLix.Diagnostics;

using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba
{
    public class VimbaTrigger : SingletonRefObject, IVimbaTrigger
    {
        private readonly ServerChangeCollection<ITriggerChange> _triggerChangeCallbacks;
        private IVimbaAPI _vimbaAPI;

        public VimbaTrigger(ICoreLogicTrunk trunk)
        {
            // Looks the API up by the literal "API"; if it is absent, the first SetVimbaEnum below
            // throws NullReferenceException.
            _vimbaAPI = trunk.GetInterfaceX("API") as IVimbaAPI;

            _triggerChangeCallbacks = new ServerChangeCollection<ITriggerChange>();

            // Both writes happen during construction, before any online check.
            _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerActivation, VimbaTriggerActivation.RisingEdge.ToString());
            _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerSelector, "FrameStart");
        }

        public bool TriggerIn
        {
            get => TriggerMode == VimbaTriggerMode.TriggerIn;
            set
            {
                // Only TriggerIn and None are produced here.
                var mode = value == true ? VimbaTriggerMode.TriggerIn : VimbaTriggerMode.None;
                if (TriggerMode == mode) return;

                TriggerMode = mode;
            }
        }

        public double TriggerInDelay
        {
            // No input delay is supported: reads return 0 and writes are ignored.
            get => 0.0;

            set
            {
                
            }
        }

        public TriggerPolarity TriggerInPolarity
        {
            get => TriggerPolarity.Positive;
            set
            {
                
            }
        }

        /// <summary>
        /// Trigger output is unsupported; the related members return fixed values and ignore
        /// writes.
        /// </summary>
        public bool SupportsTriggerOut => false;

        public bool TriggerOut { get => false; set { } }

        public double TriggerOutDelay { get => 0; set { } }

        /// <summary>
        /// Reports a range of 0 to 0 with empty units, since neither delay can be adjusted.
        /// </summary>
        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = max = 0.0;
            units = "";
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = max = 0.0;
            units = "";
        }

        #region "IServerChange Members"
        /// <summary>
        /// Only ITriggerChange callbacks are kept; any other callback returns false.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback is ITriggerChange)
                return _triggerChangeCallbacks.AddCallback(callback as ITriggerChange);

            return false;
        }

        /// <summary>
        /// A null callback throws; an ITriggerChange callback receives both notifications so it can
        /// match the current mode.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
                throw new Exception("Null callback type was passed in to VimbaTrigger.EventRefresh()");
          
            if (callback is ITriggerChange trigCallback)
            {
                trigCallback.TriggerInChanged(this);
                trigCallback.TriggerTypeChanged(this);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback is ITriggerChange)
                return _triggerChangeCallbacks.RemoveCallback(callback as ITriggerChange);

            return false;
        }
        #endregion

        #region IPersistent implementation

        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary state = new PersistentStateDictionary();
            // Stores the mode as read from the camera at save time.
            state["TRIGGER_MODE"] = TriggerMode;
            return state;
        }

        /// <summary>
        /// A missing key or a wrong type is swallowed and the mode is left unchanged; an equal mode
        /// writes nothing.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            try
            {
                VimbaTriggerMode newMode = (VimbaTriggerMode)state["TRIGGER_MODE"];
                if (TriggerMode == newMode) return;
                TriggerMode = newMode;
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// True = Camera will acquire when externaly triggered [by default the rising edge]
        /// False = Cameras free runs at preset framerate
        /// </summary>
        public VimbaTriggerMode TriggerMode
        {
            get
            {
                // Both features must match: mode On with a source other than Line2 reads as None.
                return (_vimbaAPI.GetVimbaEnum(VimbaFeature.TriggerMode) == "On" &&
                        _vimbaAPI.GetVimbaEnum(VimbaFeature.TriggerSource) == VimbaTriggerSource.Line2.ToString()) ?
                    VimbaTriggerMode.TriggerIn : VimbaTriggerMode.None;
            }
            set
            {
                // While the camera is offline the setter does nothing and no callbacks fire.
                if (!_vimbaAPI.VimbaCameraIsOnline)
                    return;
                // An unchanged mode skips both writes and the notifications.
                if (TriggerMode == value)
                    return;

                if (value == VimbaTriggerMode.None)
                {
                    _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerMode, "Off");         // Source: Freerun, Line1, Line2, Software
                    _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerSource, VimbaTriggerSource.Freerun.ToString());
                }
                else
                {
                    // Only Ethernet interfaces can enable the trigger. Any other type throws
                    // NotImplementedException before the callbacks fire, and callers of TriggerIn
                    // get the same exception.
                    switch (_vimbaAPI.Camera.InterfaceType)
                    {
                        case VimbaInterfaceType.Ethernet:
                            _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerMode, "On");
                            _vimbaAPI.SetVimbaEnum(VimbaFeature.TriggerSource, VimbaTriggerSource.Line2.ToString());
                            break;
                        default:
                            throw new NotImplementedException(string.Format("{0} trigger not implemented",
                                _vimbaAPI.Camera.InterfaceType));
                    }
                }
                // Callbacks are notified only after the camera writes have completed.
                _triggerChangeCallbacks.CallAll(cb => cb.TriggerTypeChanged(this));
                _triggerChangeCallbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }
    }
}
