using System;
using System.IO;

using EvsaLix.Results.Translation;

using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;

using Fenreria.TreePattern.Interfaces;

using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;

namespace Fenreria.Logger
{
	/// <summary>
	/// Summing logger writes to a log file the horizonal and vertical sums of light data, performs the requested summing for power/energy. 
	/// </summary>
	/// <seealso cref="Fenreria.Logger.LoggingPersisterBase" />
	public class SummingPersister : LoggingPersisterBase
	{

#region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SummingPersister"/> class.
        /// </summary>
        /// <param name="loggingTrunk">CLT for the logging persisters</param>
        /// <exception cref="System.ArgumentNullException">Logging CLT</exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public SummingPersister( ISupportGetInterfaceX loggingTrunk)
        {
			if (loggingTrunk == null)
			{
				throw new ArgumentNullException("Logging CLT");
			}

            ISupportGetInterfaceX baseTrunk = loggingTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportGetInterfaceX;
            if (baseTrunk == null)
            {
                throw new InvalidOperationException("SummingPersistor is unable to locate the translator trunk");
            }

			_translator = baseTrunk.GetInterfaceX(ResultTranslatorInterfaces.PE_TRANSLATOR.ToString()) as ITranslateResults;

			if (_translator == null)
			{
				throw new System.InvalidOperationException("SummingPersistor is unable to locate a power/energy translator");
			}
		}
        #endregion

        #region public methods

        /// <summary>
        /// Writes the frame. Data is IFrame interface that is used to create the log
        /// </summary>
        /// <param name="data">Data contains an IFrame interface to the data to be logged</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public override PersisterStatus WriteFrame(object data)
		{
			IFrame frame = data as IFrame;

			if (frame == null)
			{
				throw new ArgumentException("SummingPersister expects an IFrame for data");
			}

			// get the data into a convient format
			int h = frame.Height;
			int w = frame.Width;
			int[] rawData = frame.Data;

			// initialize the sum arrays
			long[] colTotals = new long[w];
			long[] rowTotals = new long[h];

			// do the math
			for (int x = 0; x < w; x++)
			{
				for (int y = 0; y < h; y++)
				{
					// Frame.Data is taken as row-major, with the pixel at (x, y) at y * w + x. For
					// example, if w = 4, then (1, 2) is at index 9. Totals are long so that
					// summing many int pixels does not overflow.
					long value = rawData[y * w + x];
					colTotals[x] += value;
					rowTotals[y] += value;
				}
			}

			// write the data
			StreamWriter loggingFile;

			// account for the possibility of the file continued running
			try
			{
				loggingFile = new StreamWriter(_fileName, true);
			}
			catch
			{
				_status = PersisterStatus.FAILURE;
				return _status;
			}

			string lineToWrite = string.Empty;

			// Formats starting with "n" are swapped for "f0" so that thousands separators cannot
			// clash with _listSeparator. Any precision in the "n" format is lost.
			string numericFormat = _translator.DefaultFormat.StartsWith("n") ? "f0" : _translator.DefaultFormat;

			foreach (long colTotal in colTotals)
			{
				// Each value is followed by a separator, so the units text ends up as the last
				// field on the line.
				lineToWrite += _translator.Translate(colTotal).ToString(numericFormat) + _listSeparator;
			}

			// add the units to the last of the group
			loggingFile.WriteLine(lineToWrite + _translator.Units);

			lineToWrite = string.Empty;

			foreach (long rowTotal in rowTotals)
			{
				lineToWrite += _translator.Translate(rowTotal).ToString(numericFormat) + _listSeparator;
			}

			loggingFile.WriteLine(lineToWrite + _translator.Units);
			// A blank line marks the end of each frame's block, which is a column-sum line
			// followed by a row-sum line.
			loggingFile.WriteLine(string.Empty);

			loggingFile.Close();

			return _status;
		}

#endregion

#region private methods an attributes

		/// <summary>
		/// The Translate Results engine
		/// </summary>
        private ITranslateResults _translator;
#endregion

    }
}
