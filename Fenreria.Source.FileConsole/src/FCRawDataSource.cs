using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole
{
	/// <summary>
	/// This is a best effort attempt to simulate a data source when looking at recorded data.
	/// Current Frame Format is always as defined in the data.
	/// Lens must always be a valid value.
	/// Gamma always defaults to 1.
	/// Since the data always exists the capture and the data sources are active.
	/// 
	/// </summary>
	public class FCRawDataSource : RawDataSourceBase, IPersistent
	{
		/// <summary>
		/// Set when AddCustomFrameFormat is given a name already stored. The next
		/// RemoveFrameFormatByName call then refuses and clears it. Example: "A" is stored; adding
		/// "A" again sets the flag, so removing the old name returns false and the flag goes back
		/// to false.
		/// </summary>
		private bool _formatExists;
		/// <summary>
		/// Starts as 100x100 L8 but is not in _supportedFormats, so selecting it by name fails
		/// until it has been added.
		/// </summary>
		private IRawFrameFormat _frameFormat = new RawFrame(100, 100, DataEncoding.L8, 1, 1, BinType.Binning);
		private readonly ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
		/// <summary>
		/// Keys are the format's ToString text, which is the same name callers pass to select or
		/// remove a format.
		/// </summary>
		private readonly IDictionary<string, IRawFrameFormat> _supportedFormats = new Dictionary<string, IRawFrameFormat>();

		public FCRawDataSource(ICoreLogicTrunk trunk)
			: base(trunk)
		{
		}

		public override IList<string> GetSupportedFrameFormats()
		{
			IList<string> retVal = new List<string>();
			// Only the current format is listed, even when the dictionary holds others.
			retVal.Add(CurrentFrameFormat.ToString());
			return retVal;
		}

		public override bool SetFrameFormatByName(string strFormatName)
		{
			if (!_supportedFormats.ContainsKey(strFormatName))
			{
				return false;
			}
			// PreChanged fires before the same-name check, so selecting the current format again
			// sends PreChanged alone, with no Changed or Post event.
			_frameFormatCallbacks.CallAll(cb => cb.FrameFormatPreChanged(this));
			if (strFormatName == _frameFormat.ToString())
			{
				// same format as before.
				return true;
			}
			_frameFormat = _supportedFormats[strFormatName];
			_frameFormatCallbacks.CallAll(cb => cb.FrameFormatChanged(this));
            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatPostChanged(this));

            return true;
		}

		public override bool AddCustomFrameFormat(object frameFormatMetric)
		{
			if (!(frameFormatMetric is IRawFrameFormat))
			{
				return false;
			}

			var src = (IRawFrameFormat)frameFormatMetric;
			// Stores a new RawFrame built from the source's fields rather than the object the
			// caller passed in.
			var newFormat = new RawFrame(src.Width, src.Height, src.BitEncoding, src.BinningX, src.BinningY, src.BinningType);
			if (_supportedFormats.ContainsKey(newFormat.ToString()))
			{
				_formatExists = true;
				return true;
			}
			_supportedFormats.Add(newFormat.ToString(), newFormat);
			return true;
		}

		public override bool RemoveFrameFormatByName(string strFormatName)
		{
			if (_supportedFormats.ContainsKey(strFormatName) && !_formatExists)
			{
				_supportedFormats.Remove(strFormatName);
				return true;
			}

			// Any refused removal clears the flag, including one for a name that was never stored.
			_formatExists = false;
			return false;
		}

		public override IRawFrameFormat CurrentFrameFormat
		{
			get { return _frameFormat; }
		}

		public override string CurrentFrameFormatName
		{
			get { return _frameFormat.ToString(); }
		}

		public override IDSInfo DataSourceInfo
		{
			get { return _currentDSInfo; }
		}

		public override bool Lens
		{
			set { }
		}

		public override double Gamma
		{
			set { }
		}

		public override bool SupportsUltracal
		{
			get { return false; }
		}

		public override bool SupportsPowerMeter
		{
			get { return false; }
		}


		public override bool SupportsVideoTrigger
		{
			get { return false; }
		}

		public override int VideoTriggerLevel
		{
			set { }
		}

		public override bool CalibrateCamera()
		{
			throw new NotSupportedException();
		}
		#region Event Handler
		public override bool AddCallback(IServerChange callback)
		{
			lock (_frameFormatCallbacks)
			{
				if (callback == null)
				{
					throw new Exception("Null callback type was passed in to FCRawDataSource.AddCallback() ");
				}
				bool retVal = false;
				if (callback is IRawDataSourceChange)
				{
					retVal = _frameFormatCallbacks.AddCallback(callback as IRawDataSourceChange);
				}
				// Returns true if either this collection or the base class accepted the callback.
				retVal |= base.AddCallback(callback);
				return retVal;
			}
		}

		public override bool RemoveCallback(IServerChange callback)
		{
			lock (_frameFormatCallbacks)
			{
				if (callback == null)
				{
					throw new Exception("Null callback type was passed in to FCRawDataSource.RemoveCallback() ");
				}
				bool retVal = false;
				if (callback is IRawDataSourceChange)
				{
					retVal = _frameFormatCallbacks.RemoveCallback(callback as IRawDataSourceChange);
				}
				retVal |= base.RemoveCallback(callback);
				return retVal;
			}
		}

		public override void EventRefresh(IServerChange callback)
		{
			lock (_frameFormatCallbacks)
			{
				if (callback == null)
				{
					throw new Exception("Null callback type was passed in to FCRawDataSource.EventRefresh() ");
				}

				if (callback is IRawDataSourceChange)
				{
					var cb = callback as IRawDataSourceChange;
					// Only FrameFormatChanged is replayed to a new listener, not the Pre or Post
					// events.
					cb.FrameFormatChanged(this);
				}
				base.EventRefresh(callback);
			}
		}
	

		public IPersistentStateDictionary GetState()
		{
            IPersistentStateDictionary retVal = new PersistentStateDictionary();
			return retVal;
		}

		public void SetState(IPersistentStateDictionary nodes)
		{

		}
		#endregion
	}
}
