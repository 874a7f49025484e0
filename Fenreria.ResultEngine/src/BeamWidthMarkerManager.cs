using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
	/// <summary>
	/// This object returns the currently active BeamWidthMarker on command
	/// </summary>
	public class BeamWidthMarkerManager : IManageBeamWidthMarkers, ISupportServerChange
	{
		private readonly ISupportGetInterfaceX _engine;

		private ISupportServerChange _currMarker;
		private readonly List<IApertureChange> _callbacks = new List<IApertureChange>();

		public BeamWidthMarkerManager(ISupportGetInterfaceX resultEngine)
		{
			_engine = resultEngine;
			if (_engine == null)
			{
				throw new ArgumentNullException("resultEngine");
			}
			var prt = _engine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
			if (prt == null)
			{
				throw new InvalidOperationException(
					"BeamWidthMarkerManager failed to locate the PartitionManager");
			}
			var prtc = new PartitionsChangeRouter();
			if (!prt.AddCallback(prtc))
			{
				throw new InvalidOperationException(
					"AutoApertureManager failed to register for partition change events");
			}
			prtc.ActivePartitionChange += ActivePartitionChange;
			prt.EventRefresh(prtc);
		}

		private void ActivePartitionChange(object sender)
		{
			var pm = sender as IPartitionManager;
			if (pm == null)
				throw new InvalidOperationException("Expecting a IPartitionManager here");
			// The marker's enabled state is carried over to the new partition's marker.
			bool wasEnabled = false;
			if (_currMarker != null)
			{
				var aptr = _currMarker as IAperture;
				wasEnabled = aptr.IsEnabled;
				// Subscribers are moved off the old marker before it is disabled, so its disable
				// notification does not reach them.
				foreach (var callback in _callbacks)
				{
					_currMarker.RemoveCallback(callback);
				}
				if (wasEnabled)
				{
					aptr.IsEnabled = false;
				}
			}
			_currMarker =
				_engine.GetInterfaceX(ResultEngineInterfaces.BEAM_WIDTH_APERTURE + "." + pm.ActiveID) as ISupportServerChange;
			if (_currMarker == null)
			{
				throw new InvalidOperationException(
					"BeamWidthMarkerManager cannot find the active Beam Width Marker");
			}
			// Subscribers are attached before IsEnabled is set, so they hear the new marker's
			// enable notification.
			foreach (var callback in _callbacks)
			{
				_currMarker.AddCallback(callback);
			}
			(_currMarker as IAperture).IsEnabled = wasEnabled;
		}

		#region IManageBeamWidthMarkers interface
		/// <summary>
		/// Returns the currently selected BeamWidthMarker
		/// </summary>
		public IAperture CurrentBeamWidthMarker
		{
			get { return _currMarker as IAperture; }
		}
		#endregion

		#region ISupportServerChange interface
		/// <summary>
		/// Add a subscriber for changes to this BeamWidthMarker
		/// </summary>
		/// <param name="callback">The subscribing callback</param>
		/// <returns>true if the supplied callback implements the IApertureChange interface</returns>
		public bool AddCallback(IServerChange callback)
		{
			var cback = callback as IApertureChange;
			if (cback == null) { return false; }
			// Duplicates are not added, so the move during a partition change happens once per
			// subscriber.
			if (_callbacks.Contains(cback)) { return true; }//already there!
			// The subscriber is registered on the current marker, so notifications come directly
			// from it. This needs the constructor's partition refresh to have set _currMarker.
			if (!_currMarker.AddCallback(cback)) { return false; } //add to the resultCLT aperture so notification comes from there
			_callbacks.Add(cback);
			return true;
		}

		/// <summary>
		/// Remove a current calback
		/// </summary>
		/// <param name="callback">The callback to remove</param>
		/// <returns>true if the IApertureChange callback has been positively removed or was not there to begin with</returns>
		public bool RemoveCallback(IServerChange callback)
		{
			var cback = callback as IApertureChange;
			if (cback == null) { return false; }
			if (!_callbacks.Contains(cback)) { return true; }// not there to begin with
			// If the marker refuses, the subscriber stays in the list and is moved again on the
			// next partition change.
			if (!_currMarker.RemoveCallback(cback)) { return false; }
			_callbacks.Remove(cback);
			return true;
		}

		public void EventRefresh(IServerChange callback)
		{
			_currMarker.EventRefresh(callback);
		}
		#endregion
	}
}
