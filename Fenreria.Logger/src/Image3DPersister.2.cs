/*
 * Logs frames as 3D images through the shared IExporting service, calling Save3DImage once per
 * enabled image format on each WriteFrame. The constructor takes the frame buffer and exporter
 * from the trunk and attaches an ExportRouter whose error events update the inherited _status
 * while a write is running. _loggingCount numbers the saved images, and _frameCount counts calls
 * toward an optional limit given to WriteFrame. Passing that limit, or an invalid file name
 * reported during a save, restarts both counters at 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

using EvsaLix.Extensions;
using EvsaLix.Diagnostics;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Logger
{
	public class Image3DPersister : LoggingPersisterBase, IImagePersister
	{
		#region ILoggingPersister
		public Image3DPersister(ICoreLogicTrunk beamGage)
		{
			if (beamGage == null) 
				throw new ArgumentException("Image3DPersister recieved a null parameter for ICoreLogicTrunk");
			ICoreLogicTrunk dsTrunk = (ICoreLogicTrunk)beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString());
			if (dsTrunk == null)
				throw new InvalidOperationException("Unable to find DataSourceTrunk in trunk for Image3DPersister");
			_frameBuffer = (IFrameBuffer)dsTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
			if (_frameBuffer == null)
				throw new InvalidOperationException("Unable to find Frame Buffer in dsTrunk for Image3DPersister");
			_exporting = (IExporting)beamGage.GetInterfaceX(ExportingInterfaces.EXPORTING.ToString());
			if (_exporting == null)
				throw new InvalidOperationException("Unable to find Exporting in BeamGage trunk for Image3DLogging");
			_erouter = new ExportRouter();
			_erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;
			_erouter.ErrorExportSave += _erouter_ErrorExportSave;
			if (!_exporting.AddCallback(_erouter))
				throw new InvalidOperationException("3D Image Persister was unable to register for Exporting Callbacks");
		}

		private void _erouter_ErrorExportReadOnly(object sender)
		{
			IExporting e = sender as IExporting;
			if (e == null)
				throw new InvalidOperationException("Expected an IExporting here");
			if (e.Logging)
				base._status = PersisterStatus.InvalidFileName;
		}

		/// <summary>
		/// Acts only while Logging is on. DirectoryIssue restores ReadyToLog and steps
		/// _loggingCount back by one, not below 1. InvalidFileName reports DirectoryIssue and
		/// clears the limit first so that ResetCount restarts the counters. Idle gives SaveError
		/// and any other status gives NotReady.
		/// </summary>
		private void _erouter_ErrorExportSave(object sender)
		{
			IExporting e = sender as IExporting;
			if (e == null)
				throw new InvalidOperationException("Expected an IExporting here");

			if (e.Logging)
				switch (e.Status)
				{
					case ExportingStatus.Idle:
						base._status = PersisterStatus.SaveError;
						break;
					case ExportingStatus.DirectoryIssue:
						base._status = PersisterStatus.ReadyToLog;
						if (_loggingCount > 1)
							_loggingCount--;
						break;
					case ExportingStatus.InvalidFileName:
						base._status = PersisterStatus.DirectoryIssue;
						_numFrames = 0;
						this.ResetCount();
						break;
					default:
						base._status = PersisterStatus.NotReady;
						break;
				}
		}

		public override PersisterStatus WriteFrame(object data)
		{
			_exporting.Logging = true;
			// The limit is taken fresh on each call: null clears it, and any boxed type other than
			// uint throws on the unbox.
			_numFrames = 0;
			if (data != null)
				_numFrames = (uint)data;
			base._status = PersisterStatus.ReadyToLog;
			// WarnOverwrite is switched off only while the name is reassigned, and the caller's
			// choice is then restored.
			if (_overwrite)
			{
				bool save = _exporting.WarnOverwrite;
				_exporting.WarnOverwrite = false;
				_exporting.ExportFileName = base._fileName;
				_exporting.WarnOverwrite = save;

			}
			// One frame number and one _loggingCount serve every format saved below, so the files
			// from one call share a number.
			int frame = _frameBuffer.CurrentFrameNum;
			lock (this)
			{
				if (_exporting.Bmp)
					_exporting.Save3DImage(_loggingCount, frame, ImageFormat.Bmp);
				if (_exporting.Gif)
					_exporting.Save3DImage(_loggingCount, frame, ImageFormat.Gif);
				if (_exporting.Jpeg)
					_exporting.Save3DImage(_loggingCount, frame, ImageFormat.Jpeg);
				if (_exporting.Png)
					_exporting.Save3DImage(_loggingCount, frame, ImageFormat.Png);
				if (_exporting.Tiff)
					_exporting.Save3DImage(_loggingCount, frame, ImageFormat.Tiff);
			}
			_frameCount++;
			_loggingCount++;
			// Clearing _numFrames first lets ResetCount act. Example: with a limit of 2, saves use
			// counts 1 and 2; _frameCount reaches 3 after the second call, and both counters
			// return to 1.
			if (_frameCount > _numFrames && _numFrames != 0)
			{
				_numFrames = 0;
				ResetCount();
			}

			_exporting.Logging = false;
			return base._status;
		}
		public override PersisterStatus SetFileName(string fileName)
		{
			_fileName = fileName;
			base._status = PersisterStatus.ReadyToLog;
			return base._status;
		}

		/// <summary>
		/// Switches the exporter to 3D-only output while ExportFileName is assigned, so the name is
		/// judged for 3D images, then restores the three flags unless the translated status is
		/// UnInitialized, which returns first. With overwrite true the return is ReadyToLog for any
		/// status but InvalidFileName, while Status still reports the translated value.
		/// </summary>
		public override PersisterStatus InitializeFile(IDictionary<string, object> header, bool overwrite)
		{
			bool bAscii = _exporting.Ascii;
			bool b2D = _exporting.Export2D;
			bool b3D = _exporting.Export3D;
			_exporting.Ascii = false;
			_exporting.Export2D = false;
			_exporting.Export3D = true;
			_exporting.ExportFileName = base._fileName;
			base._status = TranslateStatus();
			if (base._status == PersisterStatus.UnInitialized)
				return base._status;
			_exporting.Export3D = b3D;
			_exporting.Ascii = bAscii;
			_exporting.Export2D = b2D;
			_overwrite = overwrite;
			if (_overwrite && _status != PersisterStatus.InvalidFileName)
				return PersisterStatus.ReadyToLog;
			return base._status;
		}

		public override PersisterStatus Status
		{
			get { return _status; }
		}

		/// <summary>
		/// Does nothing while a limit from the last WriteFrame is set, so a reset from outside
		/// takes effect only once no limit is pending.
		/// </summary>
		public override void ResetCount()
		{
			if (_numFrames == 0)
			{
				_frameCount = 1;
				_loggingCount = 1;
			}
		}
		#endregion


		#region ImagePersister Members

		/// <summary>
		/// The format flags live on the exporter, not here; each true flag adds one Save3DImage
		/// call per WriteFrame.
		/// </summary>
		public bool Bmp
		{
			get
			{
				return _exporting.Bmp;
			}
			set
			{
				_exporting.Bmp = value;
			}
		}
		public bool Gif
		{
			get
			{
				return _exporting.Gif;
			}
			set
			{
				_exporting.Gif = value;
			}
		}
		public bool Jpeg
		{
			get
			{
				return _exporting.Jpeg;
			}
			set
			{
				_exporting.Jpeg = value;
			}
		}
		public bool Png
		{
			get
			{
				return _exporting.Png;
			}
			set
			{
				_exporting.Png = value;
			}
		}
		public bool Tiff
		{
			get
			{
				return _exporting.Tiff;
			}
			set
			{
				_exporting.Tiff = value;
			}
		} 
		#endregion

		#region private members
		private IExporting _exporting;
		private IFrameBuffer _frameBuffer;
		private ExportRouter _erouter;
		private bool _overwrite = false;
		/// <summary>
		/// Frame limit from the latest WriteFrame; 0 means no limit.
		/// </summary>
		private uint _numFrames = 0;
		private int _frameCount = 1;
		private int _loggingCount = 1;

		/// <summary>
		/// Maps exporter status to persister status; FileWarning gives AlreadyExists, ReadOnlyFile
		/// gives InvalidFileName, and any unlisted status gives ReadyToLog.
		/// </summary>
		private PersisterStatus TranslateStatus()
		{
			switch (_exporting.Status)
			{
				case ExportingStatus.ReadyToExport:
					return PersisterStatus.ReadyToLog;
				case ExportingStatus.InvalidFileName:
					return PersisterStatus.UnInitialized;
				case ExportingStatus.FileWarning:
					return PersisterStatus.AlreadyExists;
				case ExportingStatus.NoFrame:
				case ExportingStatus.NoPlottable2D:
				case ExportingStatus.DirectoryIssue:
					return PersisterStatus.NoData;
				case ExportingStatus.Idle:
					return PersisterStatus.NotReady;
				case ExportingStatus.ReadOnlyFile:
					return PersisterStatus.InvalidFileName;
				default:
					return PersisterStatus.ReadyToLog;
			}
		}
		#endregion
	}
}
