/*
 * Controls the Quabevel camera's hardware trigger input. Turning trigger-in on, or changing its
 * delay while on, reprograms the camera's fast-frame snapshot with the current exposure and gain
 * from the EGB interface and the frame format from the frame setter, both fetched from the trunk.
 * Trigger-out is not supported and its members are fixed stubs. Each trigger-in change notifies
 * registered ITriggerChange callbacks, and the trigger-in state can be saved to and restored from
 * a persistent state dictionary.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Source.QuabevelCamera
{
    public class QuabevelTrigger : SingletonRefObject, IQuabevelTrigger, ISupportServerChange
    {

        // Quabevel API is the only way to communicate with camera
        private readonly ICoreLogicTrunk _lucamTrunk;
        private readonly IQuabevelAPI _lucamAPI;

        /// <summary>
        /// Delay bounds in milliseconds, matching the units reported by GetTriggerInDelayRange.
        /// </summary>
        private const double DELAY_MIN = 0;
        private const double DELAY_MAX = 1000;
        /// <summary>
        /// Every access is done under a lock on this collection itself.
        /// </summary>
        private readonly ServerChangeCollection<ITriggerChange> _triggerCallbackImp;

        public QuabevelTrigger(ICoreLogicTrunk trunk)
        {
            _lucamTrunk = trunk ?? throw new System.ArgumentException("QuabevelTrigger was passed a null trunk");
            _lucamAPI = (IQuabevelAPI)_lucamTrunk.
                GetInterfaceX(QuabevelInterfaces.LUCAM_CAMERA_API.ToString()) ?? throw new System.InvalidOperationException(
                    "QuabevelTrigger unable to find QuabevelCameraAPI in trunk");
            _triggerCallbackImp = new ServerChangeCollection<ITriggerChange>();
        }

        /// <summary>
        /// Derived in SetTrigger: FRAME when TriggerIn is true, NONE otherwise.
        /// </summary>
        public QuabevelTriggerMode TriggerMode { get; private set; }

        private bool _triggerIn;

        public bool TriggerIn
        {
            get
            {
                return _triggerIn;
            }
            set
            {
                // Switching from on to off disables fast frames first; a failure throws before the
                // field changes and before callbacks run.
                if (TriggerIn && !value)
                    if (!_lucamAPI.LucamDisableFastFrames())
                        throw new InvalidOperationException("QuabevelTrigger.SetTriggerIn() unable to cancel take fast frame");

                // The field must be set before SetTrigger, which reads TriggerIn; if SetTrigger
                // throws, the field is reset to false and no callback fires.
                _triggerIn = value;
                SetTrigger();
                lock (_triggerCallbackImp)
                    _triggerCallbackImp.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        // private data member behind the TriggerDelay property
        private double _triggerDelay;

        public double TriggerInDelay
        {
            get
            {
                return _triggerDelay;
            }
            set
            {
                // DOC Specifies Trigger delay. Camera can delay trigger acquisition to control the
                // exact point in time at which the picture is taken. Supported only when Frame or
                // Sequence is selected as TriggerMode(via LUCAM_CONTEXT::eTriggerIn)

                _triggerDelay = Math.Round(Math.Max(DELAY_MIN, value), 2, MidpointRounding.ToEven);
                // Rounded first, then capped: 2.125 rounds half-to-even to 2.12, -5 becomes 0 and
                // 1500 becomes 1000.
                _triggerDelay = Math.Min(DELAY_MAX, TriggerInDelay);
                // Reprograms the snapshot so the new delay takes effect when the trigger is on,
                // and raises the same TriggerInChanged event as TriggerIn.
                SetTrigger();
                lock (_triggerCallbackImp)
                    _triggerCallbackImp.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = DELAY_MIN;
            max = DELAY_MAX;
            units = "ms";
        }

        //Quabevel does not support trigger out
        public bool TriggerOut
        {
            get
            {
                return false;
            }
            set
            { }
        }
        public double TriggerOutDelay
        {
            get
            {
                return 0;
            }
            set
            { }
        }


        /// <summary>
        /// An empty range and empty units, in line with SupportsTriggerOut being false.
        /// </summary>
        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = 0;
            max = 0;
            units = string.Empty;
        }

        public bool SupportsTriggerOut
        {
            get
            {
                return false;
            }
        }

        // This isn't used in the Quabevel trigger, so it's constant and the settter does nothing
        public TriggerPolarity TriggerInPolarity
        {
            get
            {
                return TriggerPolarity.OUTPUT_DEFAULT;
            }
            set
            { }
        }

        // this function delegates the internal member to be passed to API call to Quabevel
        private void SetTrigger()
        {
            // Computed before any hardware call, so a later failure does not change it back.
            TriggerMode = TriggerIn ? QuabevelTriggerMode.FRAME : QuabevelTriggerMode.NONE;
            // Serializes the disable and enable sequence on the camera.
            lock (this)
            {
                try
                {
                    //we must disable fast frame before we can change any exposures or trigger modes
                    if (!_lucamAPI.LucamDisableFastFrames())
                        throw new InvalidOperationException("QuabevelTrigger.SyncToHardware() unable to disable trigger in quabevel camera");

                    // Turning the trigger off ends here, with fast frames left disabled.
                    if (!TriggerIn)
                        return;

                    // The frame format and the EGB settings are looked up in the trunk on each
                    // call, so the snapshot uses their current values.
                    LucamFrameFormat currentFrameFormat = (_lucamTrunk.GetInterfaceX("QUABEVEL_FRAMESETTER") as IQuabevelFrameSetter).QuabevelFrameFormat;
                    var ebg = (IEGB)_lucamTrunk.GetInterfaceX(QuabevelInterfaces.EGB.ToString()) ?? throw new

                            System.InvalidOperationException("QuabevelTrigger.SyncToHardware() unable to get QuabevelEBG out of trunk");

                    // exposureDelay takes TriggerInDelay in milliseconds as a float; TriggerIn is
                    // always true at this point.
                    var lucamSnapShot = new LucamSnapShot(ebg.Exposure, ebg.Gain, TriggerIn, false, currentFrameFormat)
                    {
                        exposureDelay = TriggerIn ? (float)TriggerInDelay : 0f
                    };

                    if (!_lucamAPI.LucamEnableFastFrames(lucamSnapShot))
                    {
                        // The camera's last error is included in the message to explain the failed
                        // enable.
                        LucamCameraError lastError = _lucamAPI.LucamGetLastErrorForCamera();
                        throw new System.InvalidOperationException("QuabevelTrigger.SyncToHardware() unable to enable set quabevel trigger for following reason: " + lastError.ToString());
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Resets the field rather than the property, which avoids a second hardware
                    // call and notification before rethrowing.
                    _triggerIn = false;
                    throw;
                }
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new System.ArgumentException("Null callback type was passed to Quabevel.AddCallback()");

            // The callback is stored through an as-cast to ITriggerChange.
            lock (_triggerCallbackImp)
                return _triggerCallbackImp.AddCallback(callback as ITriggerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new System.ArgumentException("Null callback type was passed to Quabevel.RemoveCallback()");

            lock (_triggerCallbackImp)
                return _triggerCallbackImp.RemoveCallback(callback as ITriggerChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
                throw new System.ArgumentException("Null callback was passed to Quabevel.EventRefresh()");

            // Callbacks that are not ITriggerChange are silently ignored.
            ITriggerChange eventSubscriber = callback as ITriggerChange;

            if (eventSubscriber == null)
                return;

            // Automatically call both TriggerIn and TriggerOut changed on the subscriber
            eventSubscriber.TriggerInChanged(this);
            eventSubscriber.TriggerOutChanged(this);

        }

        public IPersistentStateDictionary GetState()
        {
            // State is saved only while the trigger is enabled; otherwise the dictionary is empty.
            if (!TriggerIn)
                return new PersistentStateDictionary();

            return new PersistentStateDictionary
            {
                ["TRIGGER_IN_ENABLED"] = TriggerIn,
                ["TRIGGER_DELAY"] = TriggerInDelay
            };
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
                return;

            // Both keys are needed to restore; values are unboxed, so they must be stored exactly
            // as bool and double or the cast throws.
            if (nodes.Keys.Contains("TRIGGER_IN_ENABLED") && nodes.Keys.Contains("TRIGGER_DELAY"))
            {
                // TriggerIn is set before the delay, so enabling programs the old delay and the
                // next line reprograms with the restored one.
                TriggerIn = (bool)nodes["TRIGGER_IN_ENABLED"];
                TriggerInDelay = (double)nodes["TRIGGER_DELAY"];
            }
            else if (TriggerIn || TriggerInDelay != 0)
            {
                // Resets only if something differs from off with zero delay, which avoids needless
                // hardware calls and notifications; disabling comes first, so the delay change
                // does not reprogram the camera.
                TriggerIn = false;
                TriggerInDelay = 0;
            }
        }
    }
}
