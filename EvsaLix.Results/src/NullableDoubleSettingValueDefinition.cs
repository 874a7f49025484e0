using System;
using System.Globalization;

namespace EvsaLix.Results
{
    /// <summary>
    /// Setting definition for an optional double, where null means no value and the range applies
    /// only to present values.
    /// </summary>
    public class NullableDoubleSettingValueDefinition : SettingValueDefinition<double?>
    {
        public NullableDoubleSettingValueDefinition(double? defaultValue, double min, double max)
        {
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
        }

        public double Max { get; }

        public double Min { get; }

        #region ISetting Overrides
        /// <inheritdoc />
        public override double? DefaultValue { get; }

        /// <inheritdoc />
        public override bool AreEqual(double? value1, double? value2)
        {
            // Boxed comparison, so NaN equals NaN and null equals only null.
            return Equals(value1, value2);
        }

        /// <inheritdoc />
        public override bool AreEqual(object value1, object value2)
        {
            if (ReferenceEquals(value1, value2))
            {
                return true;
            }

            if (value1 == null)
            {
                return false;
            }

            if (value2 == null)
            {
                return false;
            }

            // Both sides are converted with the invariant culture, so a string "1.5" and a double
            // 1.5 compare equal.
            var value1Double = Convert.ToDouble(value1, CultureInfo.InvariantCulture);
            var value2Double = Convert.ToDouble(value2, CultureInfo.InvariantCulture);
            return AreEqual(value1Double, value2Double);
        }

        /// <inheritdoc />
        /// <summary>
        ///     Coerces parameter value if val less of min, it will return min.
        ///     If it is greater than max it will return max.
        /// </summary>
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value.</returns>
        public override double? CoerceValue(double? value)
        {
            // Null and NaN both become null; otherwise the value is clamped, so with Min 0 and Max
            // 1 the value 1.5 becomes 1.
            return value == null ? null : double.IsNaN(value.Value) ? null : value < Min ? Min : value > Max ? Max : value;
        }

        /// <inheritdoc />
        /// <summary>
        ///     Coerces parameter value if val less of min, it will return min.
        ///     If it is greater than max it will return max.
        /// </summary>
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value.</returns>
        public override object CoerceValue(object value)
        {
            // A null input is converted to 0 by Convert and then clamped, so it does not stay null
            // on this path.
            var valueDouble = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return CoerceValue(valueDouble);
        }
        #endregion

    }
}
