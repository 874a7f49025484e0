/*
 * Result formatting options: date-time format, digit count, font color and size, format string and
 * type, options visibility and scientific notation. CopyFrom takes the values from another
 * instance.
 */
using EvsaLix.Configuration;
using System.Windows.Media;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultDisplayOptions
    {
        string DateTimeFormat { get; set; }
        int Digits { get; set; }
        Color FontColor { get; set; }
        int FontSize { get; set; }
        string Format { get; set; }
        DisplayFormatType FormatType { get; set; }
        bool IsFormatOptionsVisible { get; set; }
        bool ScientificNotation { get; set; }

        void CopyFrom(IResultDisplayOptions _displayOptions);
    }
}
