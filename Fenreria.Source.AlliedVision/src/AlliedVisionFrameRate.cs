/*
 * Tracks the effective acquisition frame rate of an Allied Vision camera through the Pleora raw
 * data source. Construction writes a default rate to the camera, then registers an EGBRouter with
 * the trunk's EGB, so each exposure change recomputes the rate and notifies IFrameRateChange
 * listeners. The rate can only be read; the setter, range query and supported-rate list all throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Pleora;
using EvsaLix.Configuration;

namespace Fenreria.Source.AlliedVision
{
	[Serializable]
	public class AlliedVisionFrameRate : SingletonRefObject, IFrameRate, ISupportServerChange
	{
		private const float ALLIED_VISION_DEFAULT_FRAME_RATE = 60f;

		private readonly IPleoraRawDataSource _pleoraRawDataSource;
		private double _frameRate;
		private readonly ServerChangeCollection<IFrameRateChange> _frameRateCallbackList = new ServerChangeCollection<IFrameRateChange>();

		public AlliedVisionFrameRate(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
		{
			// A null trunk or a RAW_DATA_SOURCE that is not an IPleoraRawDataSource both end in
			// ArgumentNullException.
			_pleoraRawDataSource = alliedVisionCoreLogicTrunk?.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPleoraRawDataSource ??
				throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing RAW_DATA_SOURCE");

			// Requests 60 frames per second at construction, before any exposure event is handled.
			_pleoraRawDataSource.UseFloatParameter("AcquisitionFrameRate", p => p.Value = ALLIED_VISION_DEFAULT_FRAME_RATE);
			var egbRouter = new EGBRouter("AlliedVisionFrameRate");
			egbRouter.ExposureChange += new Void_Object(ExposureChange);

			ISupportServerChange egb = alliedVisionCoreLogicTrunk?.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange ??
				throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing EGB");

			// If the EGB refuses the router, construction fails with InvalidOperationException.
			if (!egb.AddCallback(egbRouter))
				throw new InvalidOperationException("AlliedVisionFrameRate was unable to register for egb change events");
			// Asks the EGB to replay its current values to the router, so the rate can be computed
			// without waiting for an exposure change.
			egb.EventRefresh(egbRouter);
		}

		public double FrameRate
		{
			get { return _frameRate; }
			set { throw new NotSupportedException(); }
		}

		public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
		{
			throw new NotSupportedException();
		}

		public List<double> GetSupportedFrameRates()
		{
			throw new NotSupportedException();
		}

		private void ExposureChange(object sender)
		{
			// The effective rate is the lower of the requested rate and the camera's reported
			// limit: a request of 60 with a limit of 42.5 yields 42.5. Listeners are notified on
			// every exposure event, even when the result is unchanged.
			_frameRate = Math.Min(_pleoraRawDataSource.UseFloatParameter("AcquisitionFrameRate", p => p.Value),
								  _pleoraRawDataSource.UseFloatParameter("AcquisitionFrameRateLimit", p => p.Value));
			_frameRateCallbackList.CallAll(cb => cb.FrameRateChanged(this));
		}

		/// <summary>
		/// Register a callback
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool AddCallback(IServerChange callback)
		{
			return _frameRateCallbackList.AddCallback(callback as IFrameRateChange);
		}

		/// <summary>
		/// Unregister a callback
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _frameRateCallbackList.RemoveCallback(callback as IFrameRateChange);
		}

		/// <summary>
		/// Notify specified callback of all values
		/// </summary>
		/// <param name="callback"></param>
		public void EventRefresh(IServerChange callback)
		{
			if (callback is IFrameRateChange cb)
				cb.FrameRateChanged(this);
		}
	}
}
