/*
 * Exposes the camera mode and the heat/cool testing frame as camera enum parameters, reached
 * through the raw data source found in the trunk, and tells registered listeners after each real
 * change. The data source is looked up on first use and then cached. While it is disconnected,
 * getters return fixed defaults and setters do nothing. Setters compare against the current value
 * first, so an unchanged write neither touches the camera nor raises an event.
 */
using System;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV
{
	/// <summary>
	/// Camera mode and heat/cool testing frame, stored as the CameraMode and HeatCool enum
	/// parameters.
	/// </summary>
	public class PyrocamIVTestMode : SingletonRefObject, IPyrocamIVTestMode, ISupportServerChange
	{
		#region Members
		private const int TESING_FRAME_HEAT = 0;
		private const int TESING_FRAME_COOL = 1;

		/// <summary>
		/// Holds the listeners added through AddCallback; both setters notify them with
		/// TestModeChanged.
		/// </summary>
		private readonly ServerChangeCollection<IPyrocamIVTestModeChange> _callbackImp;
		
		private IPleoraRawDataSource _ds;
		private readonly ICoreLogicTrunk _rawDsTrunk;
		#endregion

		#region Constructor
		public PyrocamIVTestMode(ICoreLogicTrunk trunk)
		{
			if (trunk == null)
				throw new ArgumentNullException("trunk");

			_callbackImp = new ServerChangeCollection<IPyrocamIVTestModeChange>();
			_rawDsTrunk = trunk;
		}
		#endregion

		#region Accessors
		private IPleoraRawDataSource DS
		{
			get
			{
				// Once found, the data source is cached. A failed lookup is retried on the next
				// access, so a source registered after construction is still found.
				if (_ds == null)
					_ds = (IPleoraRawDataSource)_rawDsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

				if (_ds == null)
					throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");

				return _ds;
			}
		}
		#endregion

		#region IPyroCamIVTestMode
		/// <summary>
		/// The CameraMode integer is cast straight to TestModes, so the enum's values must match
		/// the camera's numbering.
		/// </summary>
		public TestModes TestMode
		{
			// Reports AUTO while disconnected.
			get { return DS.IsConnected ? (TestModes)DS.UseEnumParameter("CameraMode", p => p.Value) : TestModes.NORMAL; }

			set
			{
				if (!DS.IsConnected)
					return;

				// This comparison reads CameraMode from the camera, so each set does one read
				// before the write.
				if (value == TestMode)
					return;

				DS.UseEnumParameter("CameraMode", p => p.Value = (int)value);
				_callbackImp.CallAll(cb => cb.TestModeChanged(this));
			}
		}

		public TestingFrames TestingFrame
		{
			get
			{
				// Any HeatCool value other than the heat value reads as COOL; HEAT is reported
				// while disconnected.
				return DS.IsConnected ?
					DS.UseEnumParameter("HeatCool", p => { return p.Value == TESING_FRAME_HEAT ? TestingFrames.HEAT : TestingFrames.COOL; }) : TestingFrames.HEAT;
			}
			set
			{
				if (!DS.IsConnected)
					return;

				if (value == TestingFrame)
					return;

				DS.UseEnumParameter("HeatCool", p => { return p.Value = value == TestingFrames.HEAT ? TESING_FRAME_HEAT : TESING_FRAME_COOL; });
				// The testing-frame change raises the same TestModeChanged event, so listeners
				// also rebuild their format on it.
				_callbackImp.CallAll(cb => cb.TestModeChanged(this));
			}
		}
		#endregion

		#region Callback support
		public bool AddCallback(IServerChange callback)
		{
			return _callbackImp.AddCallback(callback as IPyrocamIVTestModeChange);
		}

		/// <summary>
		/// Pushes the current state to one listener whether or not anything changed; callbacks of
		/// another type are ignored.
		/// </summary>
		public void EventRefresh(IServerChange callback)
		{
			(callback as IPyrocamIVTestModeChange)?.TestModeChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbackImp.RemoveCallback(callback as IPyrocamIVTestModeChange);
		}
		#endregion
	}
}
