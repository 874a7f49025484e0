/*
 * Exposes the camera's pixel depth as a choice between 8 bits and the sensor's true depth, and
 * notifies subscribed IBitsPerPixelChange clients when it changes. The supported list stays empty
 * until the raw data source reports the camera online. The router registered in the constructor
 * then calls FindBpps, which probes the camera through the Quabevel API. The current depth is read
 * from the frame format's encoding and written through the raw data source, and persisted state is
 * reapplied through the same setter.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Source.QuabevelCamera
{
	/// <summary>
	/// This provides configuration access to the ControlQueryAPI BPP on a Quabevel
	/// CameraSourceRawDataBase object.
	/// </summary>
	public class QuabevelBitsPerPixel : SingletonRefObject, IQuabevelBitsPerPixel, IBitsPerPixel, ISupportServerChange, IPersistent
	{
		// REFERENCES ///////////////////////////////////////////////
		private readonly IQuabevelAPI _lucamAPI;
		private readonly IQuabevelRawDataSource _rds;

		// STATE ////////////////////////////////////////////////////
		readonly List<int> _supportedBpp = new List<int>();
		readonly ServerChangeCollection<IBitsPerPixelChange> _bppCallbacks = new ServerChangeCollection<IBitsPerPixelChange>();

		// INITIALIZATION ////////////////////////////////////////////
		public QuabevelBitsPerPixel(ICoreLogicTrunk trunk) : base()
		{
			_rds = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IQuabevelRawDataSource;
			if (_rds == null)
				throw new InvalidOperationException("QuabevelBitsPerPixel unable to find IQuabevelRawDataSource in trunk");

			// The router turns raw data source notifications into the CameraOnlineChange event,
			// which is the only path that fills the supported list.
			var cameraChangeRouter = new RawDataSourceRouter("QuabevelBPP");
			cameraChangeRouter.CameraOnlineChange += new Void_Object(OnCameraOnlineChange);
			if (!_rds.AddCallback(cameraChangeRouter))
				throw new InvalidOperationException("QuabevelBitsPerPixel unable to add callback to rds");

			_lucamAPI = trunk.GetInterfaceX(QuabevelInterfaces.LUCAM_CAMERA_API.ToString()) as IQuabevelAPI;
			if (_lucamAPI == null)
				throw new InvalidOperationException("QuabevelBitsPerPixel unable to find QuabevelCameraAPI in trunk");
		}

		// OBSERVATIONS //////////////////////////////////////////////
		private void OnCameraOnlineChange(object sender)
		{
			var rds = sender as IQuabevelRawDataSource;
			if (rds == null)
				throw new InvalidOperationException("Expecting a raw data source here");

			// Going offline leaves the last probed list in place.
			if (!rds.IsOnline) return;

			FindBpps();
		}

		// INTERFACE: IQuabevelBitsPerPixel //////////////////////////
		public DataEncoding QuabevelDataEncoding
		{
			get
			{
				// Only 8, 12 and 14 map to an encoding; any other reported depth throws.
				switch (BitsPerPixel)
				{
					case (8): return DataEncoding.L8;
					case (12): return DataEncoding.L16_12;
					case (14): return DataEncoding.L16_14;
					default: throw new InvalidOperationException("Camera is reporting a bpp value that we have yet to know about");
				}
			}
		}

		public int BitsPerPixel // per pixel
		{
			get
			{
				// Index 1 holds the probed true depth and index 0 the fixed 8, so the getter
				// throws until FindBpps has filled the list.
				if (_rds.CurrentFrameFormat.BitEncoding != DataEncoding.L8)
					return _supportedBpp[1];

				return _supportedBpp[0];
			}
			set
			{
				// Values outside the probed list, or equal to the current depth, are dropped
				// without notifying.
				if (_supportedBpp.Contains(value) && BitsPerPixel != value)
				{
					// Return OK if successful setting BPP.
					if (!_rds.SetFormatBpp(value))
						return;

					_bppCallbacks.CallAll(cb => cb.BitsPerPixelChanged(this));
				}
			}
		}

		public List<int> GetSupportedBitsPerPixel()
		{
			// A copy is returned, so callers cannot alter the cached list.
			return new List<int>(_supportedBpp);
		}

		// SUPPORTING METHODS ////////////////////////////////////////
		private void FindBpps()
		{
			// The list is rebuilt in the order the getter indexes it: 8 first, then the depth read
			// while the camera is in Mono12.
			_supportedBpp.Clear();
			_supportedBpp.Add(8);

			// Get the active camera format.
			var format = new LucamFrameFormat();
			var frameRate = new double();

			if (!_lucamAPI.LucamGetFormat(ref format, out frameRate))
				throw new LucamAPIException("QuabevelCameraAPI.LucamGetFormat() failed to execute in QuabevelBitPerPixel.FindBpps()");

			// Any format other than Mono12 counts as 8-bit here and is switched to Mono12 before
			// the depth query; if LucamGetTruePixelDepth then reports 12, the list becomes [8,
			// 12].
			var originalPixelFormat8Bit = (format.pixelFormat != LucamPixelFormat.Mono12);
			if (originalPixelFormat8Bit)
			{
				format.pixelFormat = LucamPixelFormat.Mono12;
				if (!_lucamAPI.LucamSetFormat(format, frameRate))
					throw new LucamAPIException("QuabevelCameraAPI.LucamSetFormat() failed to execute in QuabevelBitPerPixel.FindBpps()");
			}

			_lucamAPI.LucamGetTruePixelDepth(out var truePixelDepth);

			_supportedBpp.Add((int)truePixelDepth);

			if (!originalPixelFormat8Bit)
				return;

			// Set it back to 8 bit
			format.pixelFormat = LucamPixelFormat.Mono8;
			// A camera that was switched is set back to Mono8, not to the exact format first read.
			if (!_lucamAPI.LucamSetFormat(format, frameRate))
				throw new LucamAPIException("QuabevelCameraAPI.LucamSetFormat() failed to execute in QuabevelBitPerPixel.FindBpps()");
		}

		/// <summary> Callback subscription methods </summary>
		public bool AddCallback(IServerChange callback)
		{
			// Null throws; a callback of another change type is refused with false instead of an
			// exception.
			if (callback == null)
				throw new System.ArgumentException("QuabevelBitsPerPixel.AddCallback was passed a null callback");

			lock (_bppCallbacks)
				return callback is IBitsPerPixelChange pbChange && _bppCallbacks.AddCallback(pbChange);
		}

		/// <summary> Callback unsubscription methods </summary>
		public bool RemoveCallback(IServerChange callback)
		{
			if (callback == null)
				throw new ArgumentException("QuabevelBitsPerPixel.AddCallback was passed a null callback");

			lock (_bppCallbacks)
				return callback is IBitsPerPixelChange pbChange && _bppCallbacks.RemoveCallback(pbChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			if (callback == null)
				throw new ArgumentException("QuabevelBitsPerPixel.AddCallback was passed a null callback");

			// Both events are sent, so a new subscriber learns both the current depth and the
			// supported list.
			if (callback is IBitsPerPixelChange _bppCallback)
			{
				_bppCallback.BitsPerPixelChanged(this);
				_bppCallback.SupportedBitsPerPixelChanged(this);
			}
		}

		/// <summary> State Preservation methods </summary>
		public IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary _treeStateInfo = new PersistentStateDictionary();
			// Reading BitsPerPixel here throws if the camera has never come online.
			_treeStateInfo[QuabevelBitsPerPixelState.BPP_Value.ToString()] = BitsPerPixel;
			return _treeStateInfo;
		}

		public void SetState(IPersistentStateDictionary nodes)
		{
			try
			{
				// Going through the setter checks the value against the probed list and notifies
				// clients; a missing key or a non-int value is skipped.
				BitsPerPixel = (int)nodes[QuabevelBitsPerPixelState.BPP_Value.ToString()];
			}
			catch
			{
				// Ignore errors if this parameter is not available in the treestate.                
			}
		}
	}
}
