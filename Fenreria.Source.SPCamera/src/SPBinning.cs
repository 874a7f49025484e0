using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera
{
	/// <summary>
	/// Tracks the camera's pixel binning as the string "1x1" or "2x2" and notifies IBinningChange
	/// listeners when it changes.
	/// </summary>
	public class SPBinning : SingletonRefObject, IBinning, IHardwareSync
	{
		readonly ICoreLogicTrunk _spTrunk;
		readonly ServerChangeCollection<IBinningChange> _callbacks;


		public SPBinning(ICoreLogicTrunk trunk)
		{
			_spTrunk = trunk;
			_callbacks = new ServerChangeCollection<IBinningChange>(Get__SourceFileName());
		}

		#region Implementation of IBinning

		private string _currentBinningMode = "1x1";
		
		/// <summary>
		/// Get/set the current binning mode.  If the binning mode being passed is a different mode
		/// than the one currently being used, then binning callbacks will be called.
		/// </summary>
		public string Binning
		{
			get
			{
				return _currentBinningMode;
			}
			set
			{
				if (_currentBinningMode == value) return;

				lock (_callbacks)
				{
					// Any other string is ignored without an error, and the current mode stays as
					// it is.
					if ((value == "1x1") || (value == "2x2"))
					{
						_currentBinningMode = value;
						_callbacks.CallAll(cb => cb.BinningChanged(this));
					}
				}
			}

		}


		public IList<string> GetSupportedBinning()
		{
			IList<string> retVal = new List<string>();
			retVal.Add("1x1");
			retVal.Add("2x2");
			return retVal;
		}
		#endregion

		#region Implementation of ISupportServerChange

		/// <summary>
		/// A callback that is not an IBinningChange is passed on as null, and the collection
		/// decides what happens to it.
		/// </summary>
		public bool AddCallback(IServerChange callback)
		{
			if (callback == null) throw new ArgumentException("Null callback type was passed in to SPBinning.AddCallback()");

			lock (_callbacks)
			{
				return _callbacks.AddCallback(callback as IBinningChange);
			}
		}

		public bool RemoveCallback(IServerChange callback)
		{
			if(callback == null) throw new Exception("Null callback type was passed in to SPBinning.RemoveCallback()");

			lock (_callbacks)
			{
				return _callbacks.RemoveCallback(callback as IBinningChange);
			}
		}

		public void EventRefresh(IServerChange callback)
		{
			if(callback == null) throw new Exception("Null callback type was passed in to SPBinning.EventRefresh()");

			var cb = callback as IBinningChange;
			if(cb != null)
				cb.BinningChanged(this);
		}
		#endregion

		/// <summary>
		/// Reads the binning back from the raw data source without notifying listeners. Only
		/// BinningX is read, and any value other than 2 maps to "1x1".
		/// </summary>
		public void SyncToHardware()
		{
			// Check the hardware - we should be in sync here...
			var rds = _spTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
			// by convention, all binnings are the same for X and Y
			var binX = rds.CurrentFrameFormat.BinningX;
			if (binX == 2)
			{
				_currentBinningMode = "2x2";
			}
			else
			{
				_currentBinningMode = "1x1";
			}
		}
	}


}
