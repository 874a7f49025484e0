using System.Windows.Media;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// How a shown result is written: its number format and digits, scientific notation, its font's
    /// size and colour, the format of a date and time.
    /// </summary>
    public class ResultDisplayOptions : IResultDisplayOptions
    {
        public string DateTimeFormat { get; set; } = "G";
        public int Digits { get; set; } = 3;
        public Color FontColor { get; set; } = Colors.Black;
        public int FontSize { get; set; } = 12;
        public string Format { get; set; } = "n3";
        public DisplayFormatType FormatType { get; set; } = DisplayFormatType.number;
        public bool IsFormatOptionsVisible { get; set; } = true;
        public bool ScientificNotation { get; set; }

        public void CopyFrom(IResultDisplayOptions displayOptions)
        {
            DateTimeFormat = displayOptions.DateTimeFormat;
            Digits = displayOptions.Digits;
            FontColor = displayOptions.FontColor;
            FontSize = displayOptions.FontSize;
            Format = displayOptions.Format;
            FormatType = displayOptions.FormatType;
            IsFormatOptionsVisible = displayOptions.IsFormatOptionsVisible;
            ScientificNotation = displayOptions.ScientificNotation;
        }
    }
}
