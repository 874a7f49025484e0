/*
 * Snapshots camera details for display. Firmware version and pixel scale come from the raw data
 * source, and the maximum resolution comes from the frame-format controller. All values are read
 * once in the constructor, and the getters only return the stored strings, so later changes are
 * not reflected.
 */
using System;

using EvsaLix.UI;
using EvsaLix.UI.ViewModels;


using Fenreria.Interfaces;
using Fenreria.Interfaces.Vimba;
using Fenreria.UI.Client;

using Fenreria.UI.Client.Controllers;

namespace RingCoreProfiler.Source.Vimba.UI.ViewModels
{
	public class VimbaInfoViewModel : ViewModelBase
	{
		private readonly string _resolution;
		private readonly IVimbaRawDataSource _vimbaRawDataSource;

		private string _pixelScaleXString;
		private string _pixelScaleYString;
		private string _firmwareVersion;

		public VimbaInfoViewModel (IVimbaRawDataSource vimbaRawDataSource,
			IFrameFormatController frameFormatController)
		{
			if (frameFormatController == null) {
				throw new ArgumentNullException ("frameFormatController");
			}

			_vimbaRawDataSource = vimbaRawDataSource ?? throw new ArgumentNullException ("vimbaRawDataSource");

			// An explicit cast, so a frame format that is not an IRawFrame throws
			// InvalidCastException here.
			var cameraFrameFormat = (IRawFrame)vimbaRawDataSource.CurrentFrameFormat;
			_pixelScaleXString = cameraFrameFormat.PixelScaleXum.ToString();
			_pixelScaleYString = cameraFrameFormat.PixelScaleYum.ToString();

			_firmwareVersion = vimbaRawDataSource.FirmwareVersion;

			var format = frameFormatController.CurrentFormat;
			// For example, a format with MaxWidth 1920 and MaxHeight 1080 yields "1920 x 1080",
			// and a null format yields "Unknown".
			_resolution = format != null ? $"{format.MaxWidth} x {format.MaxHeight}" : "Unknown";
		}

		public string FirmwareVersion { get { return _firmwareVersion; } }
		public string PixelScaleX { get { return _pixelScaleXString; } }


		public string PixelScaleY { get { return _pixelScaleYString; } }

		public string Resolution { get { return _resolution; } }
	}
}
