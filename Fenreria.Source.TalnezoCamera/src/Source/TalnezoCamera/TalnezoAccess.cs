/*
 * Keeps nine on/off flags for a camera source and tells listeners when one of them changes. Each
 * property setter ignores a write of the value it already holds. Otherwise it stores the new value
 * and calls the matching ITalnezoAccessChange method on every registered listener. Listeners join
 * and leave through AddCallback and RemoveCallback, and EventRefresh replays all nine
 * notifications to one listener so it can read the whole current state. GetState and SetState copy
 * the flags to and from a persistent dictionary keyed by TalnezoAccessState names, and SetState
 * ends by refreshing every registered listener.
 */
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Talnezo;
using System;
using EvsaLix.Configuration;


namespace Fenreria.Source.TalnezoCamera
{
	public class TalnezoAccess : SingletonRefObject,
		ITalnezoAccess, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// A null trunk throws ArgumentException before any field is set. The listener collection
		/// is created here, so it is never null when setters or callback methods run.
		/// </summary>
		public TalnezoAccess(ICoreLogicTrunk trunk)
		{
			if (trunk == null)
			{
				throw new ArgumentException("Valid trunk object required to create TalnezoAccess");
			}
			_xenTrunk = trunk;
		    _callbackImp = new ServerChangeCollection<ITalnezoAccessChange>();
		}

		#region INTF Specifics
		/// <summary>
		/// Example: FrameFormatOn starts true. Assigning true returns at once with no callbacks.
		/// Assigning false stores false, then calls FrameFormatOnChanged(this) on each listener,
		/// which can read the new value through this getter. The eight properties below follow the
		/// same pattern, each with its own callback.
		/// </summary>
		public bool FrameFormatOn
		{
			get { return _frameFormatOn; }
			set
			{
				if (value == _frameFormatOn)
					return;
				_frameFormatOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.FrameFormatOnChanged(this);
				});
			}
		}

		public bool FrameRateOn
		{
			get { return _frameRateOn; }
			set
			{
				if (value == _frameRateOn)
					return;
				_frameRateOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.FrameRateOnChanged(this);
				});
			}
		}

		public bool EGBOn
		{
			get { return _EGBOn; }
			set
			{
				if (value == _EGBOn)
					return;
				_EGBOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.EGBOnChanged(this);
				});
			}
		}

		public bool TriggerOn
		{
			get { return _triggerOn; }
			set
			{
				if (value == _triggerOn)
					return;
				_triggerOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.TriggerOnChanged(this);
				});
			}
		}

		public bool CaptureOn
		{
			get { return _captureOn; }
			set
			{
				if (value == _captureOn)
					return;
				_captureOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.CaptureOnChanged(this);
				});
			}
		}

		public bool TalnezoInfoOn
		{
			get { return _talnezoInfoOn; }
			set
			{
				if (value == _talnezoInfoOn)
					return;
				_talnezoInfoOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.TalnezoInfoOnChanged(this);
				});
			}
		}

		public bool TalnezoFWInfoOn
		{
			get { return _talnezoFWInfoOn; }
			set
			{
				if (value == _talnezoFWInfoOn)
					return;
				_talnezoFWInfoOn = value;
				_callbackImp.CallAll(delegate(ITalnezoAccessChange cb)
				{
					cb.TalnezoFWInfoOnChanged(this);
				});
			}
		}

		public bool TalnezoCoolingOn
		{
			get { return _talnezoCoolingOn; }
			set
			{
				if (value == _talnezoCoolingOn)
					return;
				_talnezoCoolingOn = value;
				_callbackImp.CallAll(delegate (ITalnezoAccessChange cb)
				{
					cb.TalnezoCoolingOnChanged(this);
				});
			}
		}

		public bool TalnezoCorrectionOn
		{
			get { return _talnezoCorrectionOn; }
			set
			{
				if (value == _talnezoCorrectionOn)
					return;
				_talnezoCorrectionOn = value;
				_callbackImp.CallAll(delegate (ITalnezoAccessChange cb)
				{
					cb.TalnezoCorrectionOnChanged(this);
				});
			}
		}

		#endregion


		#region ISupportServerChange: Callback support
		/// <summary>
		/// Returns the collection's result. False means the callback was not added, either because
		/// it is not an ITalnezoAccessChange or because the collection declined it.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			if (callback == null)
				throw new ArgumentException("Null callback type was passed in to " +
										   "TalnezoAccess.AddCallback()");
			lock (_callbackImp)
			{
				var retval = false;
				// Only ITalnezoAccessChange listeners are stored; any other non-null callback gives
				// false rather than an exception.
				if (callback is ITalnezoAccessChange)
				{
					retval = _callbackImp.AddCallback(callback as ITalnezoAccessChange);
				}
				return retval;
			}
		}

		/// <summary>
		/// Mirrors AddCallback: a callback of another IServerChange type returns false, and a null
		/// one throws ArgumentException.
		/// </summary>
		public bool RemoveCallback(IServerChange callback)
		{
			if (callback == null)
				throw new ArgumentException("Null callback type was passed in to " +
										   "TalnezoAccess.RemoveCallback()");
			lock (_callbackImp)
			{
				var retval = false;
				if (callback is ITalnezoAccessChange)
				{
					retval = _callbackImp.RemoveCallback(callback as ITalnezoAccessChange);
				}
				return retval;
			}
		}
		
		/// <summary>
		/// Sends all nine change calls to the given callback in property order, whether or not it
		/// is registered, so a new listener can sync up without waiting for a real change. It takes
		/// no lock and reads the fields as they are at call time. Callbacks of other types are
		/// ignored.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			if (callback == null)
				throw new ArgumentException("Null callback type was passed in to " +
										 "TalnezoAccess.EventRefresh()");
			if (callback is ITalnezoAccessChange)
			{
				var cb = callback as ITalnezoAccessChange;
				cb.FrameFormatOnChanged(this);
				cb.FrameRateOnChanged(this);
				cb.EGBOnChanged(this);
				cb.TriggerOnChanged(this);
				cb.CaptureOnChanged(this);
				cb.TalnezoInfoOnChanged(this);
				cb.TalnezoFWInfoOnChanged(this);
				cb.TalnezoCoolingOnChanged(this);
				cb.TalnezoCorrectionOnChanged(this);
			}
		}
        #endregion

		#region IPersistent: Server state Management

		/// <summary>
		/// Gets the current state of this object
		/// </summary>
		/// <returns>A dictionary representing the state of the object</returns>
		public IPersistentStateDictionary GetState()
		{
			// Keys are the enum member names as strings, so renaming a TalnezoAccessState member
			// makes stored configurations stop matching and that flag falls back to its default.
			var nodes = new PersistentStateDictionary();
			nodes[TalnezoAccessState.FRAMEFORMAT_ON.ToString()] = _frameFormatOn;
			nodes[TalnezoAccessState.FRAMERATE_ON.ToString()] = _frameRateOn;
			nodes[TalnezoAccessState.EGB_ON.ToString()] = _EGBOn;
			nodes[TalnezoAccessState.TRIGGER_ON.ToString()] = _triggerOn;
			nodes[TalnezoAccessState.CAPTURE_ON.ToString()] = _captureOn;
			nodes[TalnezoAccessState.XENICSINFO_ON.ToString()] = _talnezoInfoOn;
			nodes[TalnezoAccessState.XENICSFWINFO_ON.ToString()] = _talnezoFWInfoOn;
			nodes[TalnezoAccessState.XENICSCOOLING_ON.ToString()] = _talnezoCoolingOn;
			nodes[TalnezoAccessState.XENICSCORRECTION_ON.ToString()] = _talnezoCorrectionOn;

			return nodes;
		}

		/// <summary>
		/// Set the state of the object based on the dictionary passed in
		/// </summary>
		/// <param name="nodes">The state dictionary</param>
		public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
		{
			// Each flag is read inside its own try with an empty catch. A missing key leaves the
			// current value, and a stored value that is not a bool fails the cast and is skipped
			// without stopping the remaining flags. If nodes is null, every ContainsKey call
			// throws and is swallowed, so no flag changes.
			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.FRAMEFORMAT_ON.ToString()))
					_frameFormatOn = (bool)nodes[TalnezoAccessState.FRAMEFORMAT_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.FRAMERATE_ON.ToString()))
					_frameRateOn = (bool)nodes[TalnezoAccessState.FRAMERATE_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.EGB_ON.ToString()))
					_EGBOn = (bool)nodes[TalnezoAccessState.EGB_ON.ToString()];
			}
			catch { }
				
			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.TRIGGER_ON.ToString()))
					_triggerOn = (bool)nodes[TalnezoAccessState.TRIGGER_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.CAPTURE_ON.ToString()))
					_captureOn = (bool)nodes[TalnezoAccessState.CAPTURE_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.XENICSINFO_ON.ToString()))
					_talnezoInfoOn = (bool)nodes[TalnezoAccessState.XENICSINFO_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.XENICSFWINFO_ON.ToString()))
					_talnezoFWInfoOn = (bool)nodes[TalnezoAccessState.XENICSFWINFO_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.XENICSCOOLING_ON.ToString()))
					_talnezoCoolingOn = (bool)nodes[TalnezoAccessState.XENICSCOOLING_ON.ToString()];
			}
			catch { }

			try
			{
				if (nodes.ContainsKey(TalnezoAccessState.XENICSCORRECTION_ON.ToString()))
					_talnezoCorrectionOn = (bool)nodes[TalnezoAccessState.XENICSCORRECTION_ON.ToString()];
			}
			catch { }

			// The fields above were assigned directly, bypassing the setters, so no per-flag
			// notification has fired yet. Passing EventRefresh gives every registered listener all
			// nine change calls, even for flags that did not change.
			_callbackImp.CallAll(EventRefresh);
		}

		#endregion

		#region Private Data
		private ICoreLogicTrunk _xenTrunk;
		private ServerChangeCollection<ITalnezoAccessChange> _callbackImp;
		/// <summary>
		/// Defaults hold until SetState loads stored values: trigger, info and firmware info start
		/// off, and the other six start on.
		/// </summary>
		bool _frameFormatOn = true;
		bool _frameRateOn = true;
		bool _EGBOn = true;
		bool _triggerOn = false;
		bool _captureOn = true;
		bool _talnezoInfoOn = false;
		bool _talnezoFWInfoOn = false;
		bool _talnezoCoolingOn = true;
		bool _talnezoCorrectionOn = true;
		#endregion
	}
}
