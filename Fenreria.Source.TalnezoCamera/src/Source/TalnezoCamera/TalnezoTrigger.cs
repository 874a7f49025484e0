using System;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Interfaces.TalnezoCamera;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Member names double as persistence keys through ToString in GetState and SetState, so
    /// renaming them orphans saved settings.
    /// </summary>
    public enum SPTriggerState
    {
        TRIGGER_IN_ENABLED,
        TRIGGER_OUT_ENABLED,
    }
    
    /// <summary>
    /// Trigger control for a Talnezo camera. Trigger-in maps to the Xeneth capture mode, and
    /// trigger-out maps to SetTriggerOut. Trigger-in and trigger-out share one delay value.
    /// </summary>
    public class TalnezoTrigger : SingletonRefObject, ITrigger
    {
        readonly ITalnezoAPI _camAPI;
        readonly ICoreLogicTrunk _xenTrunk;

        readonly ServerChangeCollection<ITriggerChange> _callbackImp;
        readonly ServerChangeCollection<ITalnezoTriggerChange> _xenCallbackImp;

        /// <summary>
        /// One delay record serves both TriggerInDelay and TriggerOutDelay, so setting either
        /// changes both.
        /// </summary>
        readonly PropertyUintStruct _triggerDelay = new PropertyUintStruct();
        bool _triggerIn;
        bool _triggerOut;
        ITalnezoRawCapture _cap;

        public TalnezoTrigger(ICoreLogicTrunk trunk)
        {
            _xenTrunk = trunk;
            _camAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;

            _callbackImp = new ServerChangeCollection<ITriggerChange>();
            _xenCallbackImp = new ServerChangeCollection<ITalnezoTriggerChange>();

            _triggerDelay.min = 0;
            _triggerDelay.max = 20000000; //20 sec max
            _triggerDelay.units = "µs";
        }

        /// <summary>
        /// Get/Set the trigger
        /// </summary>
        public bool TriggerIn
        {
            // The getter reads the camera's capture mode, and the setter compares against that
            // same reading.
            get { return _camAPI.GetCaptureMode() == CaptureMode.ExternalTrigger; }
            set
            {
                if (value == TriggerIn) return;

                //ensure that you set to the ext mode during a restart.
                if (_cap == null) _cap = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString()) as ITalnezoRawCapture;                

                // Changing capture mode while streaming is wrapped in a stop/start so capture
                // resumes in the new mode. The capture object is looked up lazily and may still be
                // null.
                var restart = _cap != null && _cap.IsStreaming;
                if (value)
                {
                    _triggerIn = true;
                    if (restart) _cap.SynchronousStop();
                    _camAPI.SetCaptureMode(CaptureMode.ExternalTrigger);
                    if (restart) _cap.SynchronousStart();
                }
                else
                {
                    _triggerIn = false;
                    if (restart) _cap.SynchronousStop();
                    _camAPI.SetCaptureMode(CaptureMode.Continuous);
                    // On return to continuous mode the restart is asynchronous, while the
                    // external-trigger path restarts synchronously.
                    if (restart) _cap.Start(); //start and stop so as to do it async
                }
                _callbackImp.CallAll(cb => cb.TriggerInChanged(this));            
                _callbackImp.CallAll<ITalnezoTriggerChange>(cb => cb.TriggerChanged(this));                
            }
        }

        /// <summary>
        /// Gets/Sets the trigger In delay 
        /// </summary>
        public double TriggerInDelay
        {
            get { return _triggerDelay.value; }
            set
            {
                // The early-exit compares the truncated value, so 5.7 equals a stored 5. A
                // negative value cast to uint is unspecified in an unchecked context.
                if ((uint)value == _triggerDelay.value) return;

                _triggerDelay.value = (uint)value;
                // Clamps to 0..20,000,000 µs. 25,000,000 becomes 20,000,000.
                if (value < _triggerDelay.min) _triggerDelay.value = _triggerDelay.min;
                if (value > _triggerDelay.max) _triggerDelay.value = _triggerDelay.max;

                _camAPI.SetTriggerDelay((uint)_triggerDelay.value);
                // Reads the delay back so the stored value is whatever the camera actually
                // accepted.
                _triggerDelay.value = _camAPI.GetTriggerDelay();

                _callbackImp.CallAll(cb => cb.TriggerInChanged(this));                
                _callbackImp.CallAll<ITalnezoTriggerChange>(cb => cb.TriggerChanged(this));
            }            
        }

        /// <summary>
        /// Gets the high or low polarity trigger
        /// </summary>
        public TriggerPolarity TriggerInPolarity { get { return TriggerPolarity.High; } set{}}

        /// <summary>
        /// Gets the trigger in delay range
        /// </summary>        
        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = _triggerDelay.min;
            max = _triggerDelay.max;
            units = _triggerDelay.units;
        }

        /// <summary>
        /// Indicates support for Trigger Out property
        /// </summary>
        public bool SupportsTriggerOut { get { return true; } }

        /// <summary>
        /// Get/Set the trigger
        /// </summary>
        public bool TriggerOut
        {
            get
            {
                return _triggerOut;
            }
            set
            {
                // No change check here, so every set calls the camera and fires the callbacks,
                // even with an unchanged value.
                _camAPI.SetTriggerOut(value);
                _triggerOut = value;
                _callbackImp.CallAll(cb => cb.TriggerOutChanged(this));
                _callbackImp.CallAll<ITalnezoTriggerChange>(cb => cb.TriggerChanged(this));
            }
        }

        /// <summary>
        /// Gets/Sets the trigger delay 
        /// </summary>
        public double TriggerOutDelay
        {
            get { return _triggerDelay.value; }
            set
            {
                if ((uint)value == _triggerDelay.value) return;

                _triggerDelay.value = (uint)value;
                if (value < _triggerDelay.min) _triggerDelay.value = _triggerDelay.min;
                if (value > _triggerDelay.max) _triggerDelay.value = _triggerDelay.max;

                _camAPI.SetTriggerDelay((uint)_triggerDelay.value);
                _triggerDelay.value = _camAPI.GetTriggerDelay();

                // The out-delay setter raises TriggerInChanged rather than TriggerOutChanged, the
                // same as the in-delay setter.
                _callbackImp.CallAll(cb => cb.TriggerInChanged(this));                
                
                _callbackImp.CallAll<ITalnezoTriggerChange>(cb => cb.TriggerChanged(this));
            }
        }

        /// <summary>
        /// Gets the full SyncTools delay wait range
        /// The same range applies for both TriggerIn and TriggerOut
        /// </summary>
        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = _triggerDelay.min;
            max = _triggerDelay.max;
            units = _triggerDelay.units;
        }     

        /// <summary>
        /// Called at startup, just like all properties, to make sure the current property and delay settings in the hardware are in the correct state.
        /// Use the IPropertyChange event to get the initial value of the property.
        /// </summary>
        public void SyncToHardware()
        {            
            // Make sure the event is fired to initialize the UI.
            _callbackImp.CallAll(cb => cb.TriggerOutChanged(this));
            _callbackImp.CallAll(cb => cb.TriggerInChanged(this));
            _callbackImp.CallAll<ITalnezoTriggerChange>(cb => cb.TriggerChanged(this));            
        }

        /// <summary>
		/// Add an ISupportServerChange event callback
		/// </summary>
		/// <param name="callback">IServerChange callback</param>
		/// <returns>true upon success</returns>
		public bool AddCallback(IServerChange callback)
		{
		    if (callback == null)
		    {
		        throw new ArgumentException("Null callback type was passed in to TalnezoTrigger.AddCallback()");
		    }

		    bool retVal = false;
		    lock(_callbackImp)
		    {
		        if (callback is ITriggerChange)
		        {
		            retVal = _callbackImp.AddCallback(callback as ITriggerChange);
		        }
		    }

		    lock(_xenCallbackImp)
		    {
		        if (callback is ITalnezoTriggerChange)
		        {
		            retVal |= _xenCallbackImp.AddCallback(callback as ITalnezoTriggerChange);		
		        }
		    }
			return retVal;
		}

		/// <summary>
		/// Remove an ISupportServerChange event callback
		/// </summary>
		/// <param name="callback">IServerChange callback</param>
		/// <returns>true upon success</returns>
		public bool RemoveCallback(IServerChange callback)
		{
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to TalnezoTrigger.RemoveCallback()");
            }
            
			bool retVal = false;
            lock(_callbackImp)
            {
                if (callback is ITriggerChange)
                {
                    retVal = _callbackImp.RemoveCallback(callback as ITriggerChange);
                }
            }

            lock(_xenCallbackImp)
            {
                if (callback is ITalnezoTriggerChange)
                {
                    retVal |= _xenCallbackImp.RemoveCallback(callback as ITalnezoTriggerChange);
                }
            }
			return retVal;
		}

		/// <summary>
		/// Refresh the callback.
		/// This will force all interface methods to be called with the current camera settings.
		/// </summary>
		/// <param name="callback">IServerChange callback</param>
		public void EventRefresh(IServerChange callback)
		{
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to TalnezoTrigger.EventRefresh()");
            }

            if (callback is ITriggerChange)
            {
                ITriggerChange cb = callback as ITriggerChange;
                cb.TriggerInChanged(this);
                cb.TriggerOutChanged(this);
            }

            if (callback is ITalnezoTriggerChange)
            {
                ITalnezoTriggerChange cb = callback as ITalnezoTriggerChange;
                cb.TriggerChanged(this);
            }

		}

        /// <summary>
        /// Values are stored as bool.ToString ("True"/"False") so SetState can read them back with
        /// Boolean.Parse.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var dict = new PersistentStateDictionary();

            var tiStr = SPTriggerState.TRIGGER_IN_ENABLED.ToString();
            var toStr = SPTriggerState.TRIGGER_OUT_ENABLED.ToString();

            dict[tiStr] = this.TriggerIn.ToString();
            dict[toStr] = this.TriggerOut.ToString();

            return dict;
        }

        /// <summary>
        /// Sets the persistent state from the dictionary, if any of it's values are in the dictionary.  Normally called from Init() during application start.
        /// Loads settings from the previous time the app was run.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                this.TriggerIn = Boolean.Parse(nodes[SPTriggerState.TRIGGER_IN_ENABLED.ToString()] as string);
            }
            catch
            {
                // no-op                
            }

            try
            {
                this.TriggerOut = Boolean.Parse(nodes[SPTriggerState.TRIGGER_OUT_ENABLED.ToString()] as string);
            }
            catch
            {
                // no-op
            }
        }
    }
}
