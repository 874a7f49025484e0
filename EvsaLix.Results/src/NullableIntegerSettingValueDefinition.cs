using System;
using System.Globalization;

namespace EvsaLix.Results
{
    /// <summary>
    /// Setting definition for an optional integer, where null means no value.
    /// </summary>
    public class NullableIntegerSettingValueDefinition : SettingValueDefinition<int?>
    {
        public NullableIntegerSettingValueDefinition(int? defaultValue, int min, int max)
        {
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
        }

        public int Max { get; }

        public int Min { get; }

        #region ISetting Overrides
        /// <inheritdoc />
        public override int? DefaultValue { get; }

        /// <inheritdoc />
        public override bool AreEqual(int? value1, int? value2)
        {
            // Lifted comparison, so two nulls are equal and null never equals a number.
            return  value1 == value2;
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

            var value1Int = Convert.ToInt32(value1, CultureInfo.InvariantCulture);
            var value2Int = Convert.ToInt32(value2, CultureInfo.InvariantCulture);
            return AreEqual(value1Int, value2Int);
        }

        /// <inheritdoc />
        /// <summary>
        ///     Coerces parameter value if val less of min, it will return min.
        ///     If it is greater than max it will return max.
        /// </summary>
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value.</returns>
        public override int? CoerceValue(int? value)
        {
            // Comparisons with null are false, so null falls through both tests and is returned
            // unchanged.
            return value < Min ? Min : value > Max ? Max : value;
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
            var valueDouble = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return CoerceValue(valueDouble);
        }
        #endregion
    }
}
