/*
 * Defines a list-valued setting: the default is an empty list, two values are equal when their
 * elements match in order, and coercion returns the value unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.Results
{
    public class ListSettingValueDefinition<T> : SettingValueDefinition<IList<T>>
    {

        #region Setting Value Definition Overrides
        /// <inheritdoc />
        public override IList<T> DefaultValue { get; } = new List<T>();

        /// <inheritdoc />
        public override bool AreEqual(IList<T> value1, IList<T> value2)
        {
            // Order and length both count, so [1, 2] and [2, 1] are unequal.
            return value1.SequenceEqual(value2);
        }

        /// <inheritdoc />
        public override IList<T> CoerceValue(IList<T> value)
        {
            return value;
        }
        #endregion

    }
}
