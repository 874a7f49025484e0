/*
 * Writes a setup header and frame states through an injected IPersistSettings, checking the target
 * file on disk itself to decide whether logging may start. SetFileName sets the first status,
 * InitializeFile writes the header, and WriteFrame writes one frame per call; the last two only
 * return the status when it is not ReadyToLog.
 */
using System;
using System.IO;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using System.Collections.Generic;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace Fenreria.Logger
{
	public class BinaryPersister : ILoggingPersister
	{
		#region public
		public BinaryPersister(IPersistSettings persister)
		{
			if (persister == null)
				throw new ArgumentNullException("Persister");
			_hardPersister = persister;
		}

		public void ResetCount()
		{
			_count = 1;
		}

		/// <summary>
		/// An existing read-only file gives InvalidFileName and an existing writable one
		/// AlreadyExists; a null or empty name ends as UnInitialized whatever those checks gave.
		/// </summary>
		public PersisterStatus SetFileName(string fileName)
		{
			_hardPersister.Set(fileName);
			_fileName = fileName;
			if (File.Exists(fileName))
			{
				_status = PersisterStatus.AlreadyExists;
				FileInfo info = new FileInfo(fileName);
				if (info.IsReadOnly)
					_status = PersisterStatus.InvalidFileName;
			}
			else
				_status = PersisterStatus.ReadyToLog;

			if (fileName == null || fileName == String.Empty)
				_status = PersisterStatus.UnInitialized;

			return _status;
		}

		public PersisterStatus WriteFrame(object data) 
		{
			if (_status != PersisterStatus.ReadyToLog)
				return _status;
			PersistentStateDictionary state = new PersistentStateDictionary();
			IFrame frame = data as IFrame;
			if (frame == null)
				throw new ArgumentException("BinaryPersister is expecting an IFrame for data");
			// Each frame is keyed by its count as text, so the first write after ResetCount stores
			// key "1". The status returned by the persister gates the next call.
			state[_count++.ToString()] = frame.GetState();
			lock (this)
				_status = _hardPersister.WriteFrame(state);
			return _status;
		}

		public PersisterStatus InitializeFile(IDictionary<string, object> header, bool overwrite)
		{
			// Only an existing file is judged again here: overwrite makes it ReadyToLog, otherwise
			// it is AlreadyExists, and an InvalidFileName from SetFileName is kept.
			if (File.Exists(_fileName) && _status != PersisterStatus.InvalidFileName)
				_status = overwrite ? PersisterStatus.ReadyToLog : PersisterStatus.AlreadyExists;
			if (_status != PersisterStatus.ReadyToLog)
				return _status;
			PersistentStateDictionary tmp = new PersistentStateDictionary();
			foreach (string value in header.Keys)
				tmp[value] = header[value];
			lock (this)
				_status = _hardPersister.WriteSetup(tmp);
			return _status;
		}
		public PersisterStatus CloseFile()
		{
			return _status;
		}
		#endregion

		#region ILoggingPersister Members

		public PersisterStatus Status
		{
			get { return _status; }
		}

		#endregion

		#region private data
		IPersistSettings _hardPersister;
		private string _fileName;
		private PersisterStatus _status = PersisterStatus.UnInitialized;
		private int _count = 1;
		#endregion
	}
}
