using System;

namespace Fenreria.Logger
{
    using System.IO;

    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Interfaces.Setup;
    using Fenreria.TreePattern.Interfaces;

    using RelI = Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces;
    using TransI = Fenreria.Interfaces.ResultEngine.ResultTranslatorInterfaces;

    /// <summary>
    /// Summary description for CursorPersister.
    /// </summary>
    public class CursorPersister : LoggingPersisterBase
    {
        /// <summary>
        /// _cursorData supplies the cursor lines, and _translator converts each raw value and
        /// supplies the format and units.
        /// </summary>
        private IResult _cursorData;
        private ITranslateResults _translator;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="loggingTrunk">loggin CLT</param>
        public CursorPersister(ISupportGetInterfaceX loggingTrunk)
        {
            if (loggingTrunk == null)
            {
                throw new ArgumentNullException("Logging CLT");
            }

            ISupportGetInterfaceX resultTrunk = loggingTrunk.GetInterfaceX(RelI.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
            if (resultTrunk == null)
            {
                throw new InvalidOperationException("CursorPersistor is unable to locate the translator trunk");
            }

            this._translator = resultTrunk.GetInterfaceX(TransI.PE_TRANSLATOR.ToString()) as ITranslateResults;
            if (this._translator == null)
            {
                throw new InvalidOperationException("CursorPersistor is unable to locate a power/energy translator");
            }

            ISupportGetInterfaceX resultEngineTrunk = resultTrunk.GetInterfaceX(TransI.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
            if (resultEngineTrunk == null)
            {
                throw new InvalidOperationException("CursorPersistor is unable to locate the Result Engine");
            }

            // The lookup key is the result collection name followed by ".CursorData1D".
            this._cursorData = resultEngineTrunk.GetInterfaceX(RelI.RESULT.ToString() + "." + "CursorData1D") as IResult;
            if (this._cursorData == null)
            {
                throw new InvalidOperationException("CursorPersister was unable to find the CursorData");
            }
        }

        /// <summary>
        /// write name value pairs to file
        /// </summary>
        /// <param name="notUsed">not used</param>
        /// <returns>file exists, and has no read only flag</returns>
        public override PersisterStatus WriteFrame(object notUsed)
        {
            if (this._status != PersisterStatus.GOOD) //if we don't have the file write access just leave
            {
                return this._status;
            }

            // With no line collection, the method returns OK without writing anything, and the
            // frame count does not advance.
            ILineCollection cursors = this._cursorData.OValue as ILineCollection;
            if (cursors == null)
            {
                return this._status;
            }

            //create file if needed, if we can't, no body can
            System.IO.TextWriter tw = null;

            try
            {
                // Append mode creates the file if it is missing. If it cannot be opened, NoFile
                // makes every later WriteFrame return early.
                tw = new System.IO.StreamWriter(this._fileName, true);
            }
            catch (Exception)
            {
                this._status = PersisterStatus.DOESNT_EXIST;
                return this._status;
            }

            // Index 0 is read twice, with Direction set to Vertical before the second read. Each
            // frame therefore appends two lines, and Direction stays Vertical afterwards.
            tw.WriteLine(CreateLine((IScanLine)cursors.Lines[0]));
            cursors.Direction = Orientation.Vertical;

            tw.WriteLine(CreateLine((IScanLine)cursors.Lines[0]));

            tw.Close();

            this._frameCount++;
            this.LastFrameCount = this._frameCount;

            return this._status;
        }

        /// <summary>
        /// This reads line.Count values through GetValueAndAdvance, so it moves the line's read
        /// position forward.
        /// </summary>
        private string CreateLine(IScanLine line)
        {
            string s = String.Empty;
            // Only a lowercase "n" format has its "n" replaced by "f", so no group separators fall
            // between list-separated values. For example, "n3" becomes "f3".
            string fmt = this._translator.DefaultFormat.StartsWith("n") ? "f" + this._translator.DefaultFormat.Substring(1) : this._translator.DefaultFormat;
            for (int i = 0; i < line.Count; i++)
            {
                // Every value, including the last, is followed by the separator, and the units
                // come last. For example, with "f2", "," and "mW" the line reads "1.50,2.00,mW".
                s += this._translator.Translate(line.GetValueAndAdvance()).ToString(fmt) + this._listSeparator;
            }

            // ReSharper disable once RedundantStringFormatCall
            return String.Format("{0}{1}", s, this._translator.Units);
        }
    }
}
