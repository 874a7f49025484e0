using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;
using System;


namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A result converted to display units, with its own format and pass/fail limits.
    /// </summary>
    public interface ITranslatedResult : ISupportServerChange
    {
        string Units { get; set; }
        string ResultName { get; }   // Result Machine Name (Typically Machine ANME)
        string ResultOnlyName { get; } // Result Name Withdout Statistics
        string DisplayName { get; } // English Version of Name
        string Format { get; set; } // C#[0-n] format string associated with this result.
        ITranslateResults Translator { get; }
        IResult Result { get; }
        double? Value { get; }
        object OValue { get; }
        ResultType ResultType { get; }
        /// <summary>
        /// Pass/fail limits in display units; null means no limit.
        /// </summary>
        double? PassFailMin { get; set; }
        double? PassFailMax { get; set; }
    }
}
