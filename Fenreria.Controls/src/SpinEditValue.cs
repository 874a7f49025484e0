using System;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fenreria.Tests")]

namespace Fenreria.Controls
{
    /// <summary>
    /// The number rules of the SpinEdit, apart from WPF: a step by the change within the minimum
    /// and maximum, the text shown for a value and the value read back from typed text.
    /// </summary>
    internal static class SpinEditValue
    {
        /// <summary>
        /// Keeps a value within the minimum and maximum. With 1 to 50, 0 gives 1 and 75 gives 50.
        /// </summary>
        public static decimal Coerce(decimal value, decimal minimum, decimal maximum)
        {
            return Math.Min(Math.Max(value, minimum), maximum);
        }

        /// <summary>
        /// One step up (a positive change) or down (a negative one). A step that would pass a limit
        /// stops on it; from the limit itself it rolls over to the other limit when rollover is on,
        /// and stays otherwise. With 1 to 10 and a change of 3, 9 steps to 10, and 10 to 1 or 10.
        /// </summary>
        public static decimal Step(decimal value, decimal change, decimal minimum, decimal maximum, bool rollover)
        {
            value = Coerce(value, minimum, maximum);
            if (change >= 0 && value > maximum - change)
            {
                return value == maximum && rollover ? minimum : maximum;
            }
            if (change < 0 && value < minimum - change)
            {
                return value == minimum && rollover ? maximum : minimum;
            }
            return value + change;
        }

        /// <summary>
        /// The text of a value: with the precision's decimal places ("F"), as mantissa and exponent
        /// with that many decimals when scientific ("E"), or as the value has it when the precision
        /// is negative.
        /// </summary>
        public static string Format(decimal value, int precision, bool scientific, IFormatProvider culture)
        {
            if (precision < 0)
            {
                return value.ToString(scientific ? "E" : "G29", culture);
            }
            return value.ToString((scientific ? "E" : "F") + precision.ToString(CultureInfo.InvariantCulture), culture);
        }

        /// <summary>
        /// Reads typed text as a number ("2.5", "1E-3") within the limits, rounded to the precision
        /// when it is shown with fixed decimals. False for text that is no number.
        /// </summary>
        public static bool TryParse(string text, int precision, bool scientific, decimal minimum, decimal maximum,
            IFormatProvider culture, out decimal value)
        {
            if (!decimal.TryParse(text, NumberStyles.Float, culture, out value))
            {
                return false;
            }
            if (precision >= 0 && !scientific)
            {
                value = Math.Round(value, Math.Min(precision, 28), MidpointRounding.AwayFromZero);
            }
            value = Coerce(value, minimum, maximum);
            return true;
        }
    }
}
