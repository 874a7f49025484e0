using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// The colour a result is shown in after its pass/fail test: red when it failed, green when it
    /// passed, else the display's font colour.
    /// </summary>
    public class PassFailColorConverter : IValueConverter
    {
        public Color DefaultColor { get; set; }

        public PassFailColorConverter(Color defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as PassFail?)
            {
                case PassFail.FAILED:
                    return Colors.Red;
                case PassFail.PASSED:
                    return Colors.Green;
                default:
                    return DefaultColor;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
