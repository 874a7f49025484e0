using System;

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A range of values from Low to High, with the step between settable values where there is
    /// one, and the units the values are in.
    /// </summary>
    [Serializable]
    public readonly struct RangeWithUnits<T>
    {
        public RangeWithUnits(T low, T high, string units)
            : this(low, high, default, units)
        {
        }

        public RangeWithUnits(T low, T high, T step, string units)
        {
            Low = low;
            High = high;
            Step = step;
            Units = units;
        }

        public T Low { get; }

        public T High { get; }

        public T Step { get; }

        public string Units { get; }
    }
}
