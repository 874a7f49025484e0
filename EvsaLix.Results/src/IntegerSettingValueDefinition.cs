using System;
using System.Globalization;

namespace EvsaLix.Results
{
    /// <summary>
    /// Setting definition for a plain integer, clamped into the inclusive range Min to Max by
    /// CoerceValue.
    /// </summary>
    public class IntegerSettingValueDefinition : SettingValueDefinition<int>
    {
        public IntegerSettingValueDefinition(int defaultValue, int min, int max)
        {
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
        }

        public int Max { get; }

        public int Min { get; }

        #region ISettingValueDefinition Overrides
        /// <inheritdoc />
        public override int DefaultValue { get; }

        /// <inheritdoc />
        public override bool AreEqual(int value1, int value2)
        {
            return  value1 == value2;
        }

        /// <inheritdoc />
        public override bool AreEqual(object value1, object value2)
        {
            // Same reference, including both null, counts as equal before any conversion is tried.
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

            // Both sides are converted with the invariant culture, so a boxed long 5 and a string
            // "5" compare equal to an int 5; a value outside the int range makes Convert throw.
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
        public override int CoerceValue(int value)
        {
            // Clamps into the inclusive range, so with Min 1 and Max 10 the value 0 becomes 1, 12
            // becomes 10 and 7 stays 7.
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
            var valueInt = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return CoerceValue(valueInt);
        }
        #endregion

    }
}
