using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

using EvsaLix.Results;

namespace ResultsLib.Static
{
    /// <summary>
    /// Cursor Data 1D
    /// </summary>
    public class CursorData : Calculation1D
    {
        /// <summary>
        /// Result1
        /// </summary>
        private readonly IResult _result;

        /// <summary>
        /// ctor
        /// </summary>
        public CursorData()
        {
            // Hidden; it republishes the incoming line data unchanged.
            _result = AddResult("CursorData1D", ResultType.ResultLines);
            _result.Hide();
        }

        /// <summary>
        /// Calculate
        /// </summary>
        public override void Calculate()
        {
            // Stores the current line collection as the result object, without copying it.
            _result.OValue = _lines;
        }
    }
}
