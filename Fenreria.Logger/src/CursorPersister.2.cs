/*
 * Appends the current cursor readings to a text file on each WriteFrame, writing one line per
 * direction. The constructor finds the power/energy translator and the CursorData1D result through
 * the logging trunk, and throws if either is absent. Each value passes through the translator
 * before it is formatted, and the translator's units end every line.
 */
using System;
using System.IO;

using EvsaLix.Extensions;
using EvsaLix.Diagnostics;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger
{
	/// <summary>
	/// Result persister to save cursor information.
	/// </summary>
	public class CursorPersister : LoggingPersisterBase
	{
		private IResult _cursorData;
		private ITranslateResults _translator;

		public CursorPersister(ISupportGetInterfaceX loggingTrunk)
		{
			if (loggingTrunk == null)
				throw new ArgumentNullException("Logging CLT");

			ISupportGetInterfaceX rTrunk = loggingTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
			if (rTrunk == null)
				throw new InvalidOperationException("CursorPersistor is unable to locate the translator trunk");
			_translator = rTrunk.GetInterfaceX(ResultTranslatorInterfaces.PowerEnergyTranslator.ToString()) as ITranslateResults;
			if (_translator == null)
				throw new InvalidOperationException("CursorPersistor is unable to locate a power/energy translator");

			ISupportGetInterfaceX rEngine = rTrunk.GetInterfaceX(ResultTranslatorInterfaces.ImplementedResultEngine.ToString()) as ISupportGetInterfaceX;
			if (rEngine == null)
				throw new InvalidOperationException("CursorPersistor is unable to locate the Result Engine");
			_cursorData = rEngine.GetInterfaceX(ResultEngineInterfaces.Token.ToString() + "." + "CursorData1D") as IResult;
			if (_cursorData == null)
				throw new InvalidOperationException("CursorPersister was unable to find the CursorData");
		}

		public override PersisterStatus WriteFrame(object notUsed)
		{
			// Nothing is written unless the status is ReadyToLog, and a missing or non-collection
			// cursor result is skipped without changing _status.
			if (base._status != PersisterStatus.ReadyToLog)
				return _status;

			ILineCollection cursors = _cursorData.OValue as ILineCollection;
			if (cursors == null)
				return _status;
			TextWriter tw = null;
			try
			{
				// Opens in append mode, so each call adds to the file; any failure to open sets
				// the status to SaveError.
				tw = new StreamWriter(_fileName, true);
			}
			catch
			{
				_status = PersisterStatus.SaveError;
				return _status;
			}
			tw.WriteLine(CreateLine((IScanLine)cursors.Lines[0]));
			((IAcceptDirection)cursors).Direction = Orientation.Column;
			tw.WriteLine(CreateLine((IScanLine)cursors.Lines[0]));
			tw.Close();
			return _status;
		}
		/// <summary>
		/// Builds one text line: each value is translated, formatted and followed by
		/// _listSeparator, then the units are appended. For example, values that translate to 1.5
		/// and 2 with DefaultFormat "n2" are formatted with "f2" as 1.50 and 2.00, each followed by
		/// the separator, and then come the units.
		/// </summary>
		private string CreateLine(IScanLine line)
		{
			string cursorData = String.Empty;
			// Formats starting with "n" have the "n" replaced by "f", which leaves out the group separators
			// the "n" format adds.
			string format = _translator.DefaultFormat.StartsWith("n") ? "f" + _translator.DefaultFormat.Substring(1) : _translator.DefaultFormat;

			for (int i = 0; i < line.Count; i++)
				cursorData += _translator.Translate((double)line.GetValueAndAdvance()).ToString(format) + _listSeparator;
			return cursorData + _translator.Units;
		}
	}
}
