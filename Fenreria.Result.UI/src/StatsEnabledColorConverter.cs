/*
 * Converts a boolean binding value to a color for one-way bindings: false gives blue, true gives
 * DefaultColor, which is black unless another color is passed to the constructor or set later.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Fenreria.Result.UI
{
    public class StatsEnabledColorConverter : IValueConverter
    {
        public Color DefaultColor { get; set; }

        public StatsEnabledColorConverter()
            : this(Colors.Black)
        {         
        }

        public StatsEnabledColorConverter(Color defaultColor)
        {
            this.DefaultColor = defaultColor;
        }

        public object Convert(object value, Type targetType=null, Object parameter = null, CultureInfo culture = null)
        {
            if (value != null)
            {
                if (!(Boolean) value)
                {
                    return Colors.Blue;
                }
                return DefaultColor;
            }
            // A null value returns Binding.DoNothing so the target keeps its current color; a
            // non-boolean value throws at the unboxing cast.
            return Binding.DoNothing;
        }

        public Object ConvertBack(Object value = null, Type targetType=null, Object parameter = null, CultureInfo culture=null)
        {
            return null;
        }
    }
}
