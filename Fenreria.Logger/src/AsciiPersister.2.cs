/*
 * Logs frames as ASCII exports by driving a shared IExporting service rather than writing files
 * itself. The constructor takes the frame buffer from the data-source trunk and the exporter from
 * the top trunk, then registers an ExportRouter whose error events feed back into the inherited
 * _status. Callers set a name with SetFileName, check it with InitializeFile, then call WriteFrame
 * once per frame. Each write turns the exporter's Logging flag on, and the router handlers ignore
 * errors while that flag is off.
 */
using System;
using System.Collections.Generic;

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
	public class AsciiPersister : LoggingPersisterBase, IAsciiPersister
	{
		#region ILoggingPersister
		public AsciiPersister(ICoreLogicTrunk beamGage)
		{
			if (beamGage == null)
				throw new ArgumentException("AsciiPersister recieved a null parameter for ICoreLogicTrunk");

			ICoreLogicTrunk dsTrunk = (ICoreLogicTrunk)beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString());
			if (dsTrunk == null)
				throw new InvalidOperationException("Unable to find DataSourceTrunk in trunk for AsciiPersister");
			_frameBuffer = dsTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;
			if (_frameBuffer == null)
				throw new InvalidOperationException("Unable to find FrameBuffer in trunk for AsciiPerisister");
			_exporting = beamGage.GetInterfaceX(ExportingInterfaces.EXPORTING.ToString()) as IExporting;
			if (_exporting == null)
				throw new InvalidOperationException("Unable to get Exporting from trunk for AsciiLogging");
			// Exporter errors arrive through this router. If AddCallback returns false,
			// construction throws, so no instance exists without the handlers attached.
			_erouter = new ExportRouter();
			_erouter.ErrorExportSave += _erouter_ErrorExportSave;
			_erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;

			if (!_exporting.AddCallback(_erouter))
				throw new InvalidOperationException("Ascii Persister was unable to register for Exporting Callbacks");
		}

		private void _erouter_ErrorExportReadOnly(object sender)
		{
			IExporting e = sender as IExporting;
			if (e == null)
				throw new InvalidOperationException("Expected and IExporting here");
			if (e.Logging)
				base._status = PersisterStatus.InvalidFileName;
		}

		/// <summary>
		/// A save error counts only when the exporter is logging and has fallen back to Idle; any
		/// other exporter status leaves _status unchanged.
		/// </summary>
		private void _erouter_ErrorExportSave(object sender)
		{
			IExporting e = sender as IExporting;
			if (e == null)
				throw new InvalidOperationException("Expected an IExporting here");

			if (e.Logging && e.Status == ExportingStatus.Idle)
				base._status = PersisterStatus.SaveError;
		}

		public override PersisterStatus WriteFrame(object data)
		{
			// Logging stays on just for the save below, which is when the router handlers may
			// replace the ReadyToLog set next; the returned value is whatever they left.
			_exporting.Logging = true;
			base._status = PersisterStatus.ReadyToLog;
			// With overwrite chosen in InitializeFile, the name is reassigned while WarnOverwrite
			// is off, then the caller's setting is put back.
			if (_overwrite)
			{
				bool save = _exporting.WarnOverwrite;
				_exporting.WarnOverwrite = false;
				_exporting.ExportFileName = base._fileName;
				_exporting.WarnOverwrite = save;
			}
			// The post-increment passes the current count and then advances it, so after
			// ResetCount the first save gets 1 and the next gets 2.
			lock (this)
				_exporting.SaveAscii(_frameCount++, _frameBuffer.CurrentFrameNum);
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
		/// Forces an ASCII-only setup while ExportFileName is assigned, so the exporter judges the
		/// name for this mode, then translates the exporter status and restores the three flags. An
		/// UnInitialized result returns before the restore, leaving the forced flags in place. With
		/// overwrite true, any status but InvalidFileName is returned as ReadyToLog, while _status
		/// keeps the translated value.
		/// </summary>
		public override PersisterStatus InitializeFile(IDictionary<string, object> header, bool overwrite)
		{
			bool b2D = _exporting.Export2D;
			bool b3D = _exporting.Export3D;
			bool bAscii = _exporting.Ascii;
			_exporting.Export2D = false;
			_exporting.Export3D = false;
			_exporting.Ascii = true;
			_exporting.ExportFileName = base._fileName;
			base._status = TraslateStatus();
			if (base._status == PersisterStatus.UnInitialized)
				return base._status;
			_exporting.Export2D = b2D;
			_exporting.Export3D = b3D;
			_exporting.Ascii = bAscii;
			_overwrite = overwrite;
			if (_overwrite && _status != PersisterStatus.InvalidFileName)
				return PersisterStatus.ReadyToLog;
			return base._status;
		}

		public override PersisterStatus Status
		{
			get { return _status; }
		}

		public override void ResetCount()
		{
			_frameCount = 1;
		}
		#endregion

		#region Ascii Persister
		/// <summary>
		/// Forwards to the exporter's own ASCII flag, so a change is seen by every user of that
		/// exporter.
		/// </summary>
		public bool Ascii
		{
			get
			{
				return _exporting.Ascii;
			}
			set
			{
				_exporting.Ascii = value;
			}
		}
		#endregion
		#region private
		private readonly IExporting _exporting;
		private readonly IFrameBuffer _frameBuffer;
		private readonly ExportRouter _erouter;
		private bool _overwrite = false;
		private int _frameCount = 1;
		/// <summary>
		/// Maps exporter status to persister status; for example, FileWarning becomes AlreadyExists
		/// and ReadOnlyFile becomes InvalidFileName, and any unlisted status becomes ReadyToLog.
		/// </summary>
		private PersisterStatus TraslateStatus()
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
