using EvsaLix.Configuration;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.Interfaces.Quabevel;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera
{
	/// <summary>
	/// QuabevelAccess provides properties that describe the customer access to the Quabevel Camera
	/// based functionality.  When a change is made in the read/write properties, all clients
	/// with callback interfaces added will be notified of the processor state change.
	/// </summary>
	public class QuabevelAccess : SingletonRefObject, IQuabevelAccess, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public QuabevelAccess()
			: base()
		{
		}

		/// <summary>
		/// Every setter and both subscription methods lock on this collection, so a flag change and
		/// its notification happen as one step with respect to adding or removing subscribers.
		/// </summary>
		private Fenreria.Shared.ServerChangeCollection<Fenreria.Interfaces.Quabevel.IQuabevelAccessChange> _callbackImp = new Fenreria.Shared.ServerChangeCollection<Fenreria.Interfaces.Quabevel.IQuabevelAccessChange>();
		#region IQuabevelAccess
		/// <summary>
		/// The two info panels start hidden and the other five start shown, and SetState keeps
		/// these values for any key the saved state lacks.
		/// </summary>
		private bool _lucamInfoOn = false;
		private bool _lucamFWInfoOn = false;
		private bool _frameFormatOn = true;
		private bool _frameRateOn = true;
		private bool _egbOn = true;
		private bool _triggerOn = true;
		private bool _captureOn = true;

		/// <summary>
		/// Frame Format
		/// </summary>
		/// <value>Read/Write</value>
		public bool FrameFormatOn
		{
			get { return _frameFormatOn; }
			set
			{
				// Setting a flag to its current value returns here, so subscribers hear only of
				// real changes.
				if (_frameFormatOn == value) return;
				lock (_callbackImp)
				{
					_frameFormatOn = value;
					_callbackImp.CallAll(cb => cb.FrameFormatOnChanged(this));
				}
			}
		}

		/// <summary>
		/// Frame Rate
		/// </summary>
		/// <value>Read/Write</value>
		public bool FrameRateOn
		{
			get { return _frameRateOn; }
			set
			{
				// This reads through the property rather than the field, which gives the same
				// value since the getter returns the field unchanged.
				if (FrameRateOn == value) return;
				lock (_callbackImp)
				{
					_frameRateOn = value;
					_callbackImp.CallAll(cb => cb.FrameRateOnChanged(this));
				}
			}
		}

		/// <summary>
		/// External Gain and Black Ref
		/// </summary>
		/// <value>Read/Write</value>
		public bool EGBOn
		{
			get { return _egbOn; }
			set
			{
				if (_egbOn == value) return;
				lock (_callbackImp)
				{
					_egbOn = value;
					_callbackImp.CallAll(cb => cb.EGBOnChanged(this));
				}
			}
		}

		/// <summary>
		/// Trigger Settings
		/// </summary>
		/// <value>Read/Write</value>
		public bool TriggerOn
		{
			get { return _triggerOn; }
			set
			{
				if (_triggerOn == value) return;
				lock (_callbackImp)
				{
					_triggerOn = value;
					_callbackImp.CallAll(cb => cb.TriggerOnChanged(this));
				}
			}
		}

		/// <summary>
		/// Capture Settings
		/// </summary>
		/// <value>Read/Write</value>
		public bool CaptureOn
		{
			get { return _captureOn; }
			set
			{
				if (_captureOn == value) return;
				lock (_callbackImp)
				{
					_captureOn = value;
					_callbackImp.CallAll(cb => cb.CaptureOnChanged(this));
				}
			}
		}

		/// <summary>
		/// Lucam Information
		/// </summary>
		/// <value>Read/Write</value>
		public bool LucamInfoOn
		{
			get { return _lucamInfoOn; }
			set
			{
				if (_lucamInfoOn == value) return;
				lock (_callbackImp)
				{
					_lucamInfoOn = value;
					_callbackImp.CallAll(cb => cb.LucamInfoOnChanged(this));
				}
			}
		}

		/// <summary>
		/// Lucam Firmware Information
		/// </summary>
		/// <value>Read/Write</value>
		public bool LucamFWInfoOn
		{
			get { return _lucamFWInfoOn; }
			set
			{
				if (_lucamFWInfoOn == value) return;
				lock (_callbackImp)
				{
					_lucamFWInfoOn = value;
					_callbackImp.CallAll(cb => cb.LucamFWInfoOnChanged(this));
				}
			}
		}

		#endregion
		#region ISupportServerChange

		/// <summary>
		/// AddCallback
		/// Adds a callback interface pointer to the internal callback collection data
		/// structure. To receive event triggered callbacks, an interface of type
		/// IQuabevelAccessChange must be supplied in the callback parameter.  Returns
		/// true if the callback interface was successfully added.
		/// </summary>
		/// <param name="callback">mix in Smart Pointer
		///  of the callback interface to be added</param>
		/// <returns> Returns true if the callback interface was successfully added</returns>
		public bool AddCallback(IServerChange callback)
		{
			lock (_callbackImp)
				return callback is IQuabevelAccessChange ? _callbackImp.AddCallback(callback as IQuabevelAccessChange) : false;
		}

		/// <summary>
		/// RemoveCallback
		/// Removes a callback interface from the collection.  Returns
		/// true if callback interface was successfully removed.
		/// </summary>
		/// <param name="callback">mix in Smart Pointer
		///  of the callback interface to be removed</param>
		/// <returns>Returns true if the callback interface was successfully removed</returns>
		public bool RemoveCallback(IServerChange callback)
		{
			lock (_callbackImp)
				return callback is IQuabevelAccessChange ? _callbackImp.RemoveCallback(callback as IQuabevelAccessChange) : false;
		}

		/// <summary>
		/// EventRefresh
		/// Raises each change event for one single callback interface
		/// </summary>
		/// <param name="callback">mix in Smart Pointer for single callback interface</param>
		public void EventRefresh(IServerChange callback)
		{
			// A callback of any other type gets no events and no error.
			if (callback is IQuabevelAccessChange)
			{
				IQuabevelAccessChange cbl = callback as IQuabevelAccessChange;
				// Each handler is called once, whatever the current value, so a new subscriber can
				// copy every flag.
				cbl.FrameFormatOnChanged(this);
				cbl.FrameRateOnChanged(this);
				cbl.EGBOnChanged(this);
				cbl.TriggerOnChanged(this);
				cbl.CaptureOnChanged(this);
				cbl.LucamFWInfoOnChanged(this);
				cbl.LucamInfoOnChanged(this);
			}
		}

		#endregion

		#region IPersistent

		/// <summary>
		/// GetState
		/// </summary>
		/// <returns></returns>
		public IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary nodes = new PersistentStateDictionary();
			nodes[QuabevelAccessState.Capture.ToString()] = _captureOn;
			nodes[QuabevelAccessState.External_Gain_and_Black_Ref.ToString()] = _egbOn;
			nodes[QuabevelAccessState.Frame_Format.ToString()] = _frameFormatOn;
			nodes[QuabevelAccessState.Frame_Rate.ToString()] = _frameRateOn;
			nodes[QuabevelAccessState.Lucam_FW_Info.ToString()] = _lucamFWInfoOn;
			nodes[QuabevelAccessState.Lucam_Info.ToString()] = _lucamInfoOn;
			nodes[QuabevelAccessState.Trigger.ToString()] = _triggerOn;
			return nodes;
		}

		/// <summary>
		/// SetState
		/// </summary>
		/// <param name="nodes"></param>
		public void SetState(IPersistentStateDictionary nodes)
		{
			// Each key is read on its own, so a missing key or a value that is not a bool leaves
			// only that flag at its current value.
			try { _captureOn = (bool)nodes[QuabevelAccessState.Capture.ToString()]; }
			catch { }
			try { _egbOn = (bool)nodes[QuabevelAccessState.External_Gain_and_Black_Ref.ToString()]; }
			catch { }
			try { _frameFormatOn = (bool)nodes[QuabevelAccessState.Frame_Format.ToString()]; }
			catch { }
			try { _frameRateOn = (bool)nodes[QuabevelAccessState.Frame_Rate.ToString()]; }
			catch { }
			try { _lucamFWInfoOn = (bool)nodes[QuabevelAccessState.Lucam_FW_Info.ToString()]; }
			catch { }
			try { _lucamInfoOn = (bool)nodes[QuabevelAccessState.Lucam_Info.ToString()]; }
			catch { }
			try { _triggerOn = (bool)nodes[QuabevelAccessState.Trigger.ToString()]; }
			catch { }

			// SetState writes the fields directly, skipping the setters, so this sends every
			// change event to every subscriber, including for flags that did not change.
			_callbackImp.CallAll(EventRefresh);
		}

		#endregion
	}
}
