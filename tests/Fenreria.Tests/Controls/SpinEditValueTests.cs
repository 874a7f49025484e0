using System.Globalization;
using Fenreria.Controls;
using Xunit;

namespace Fenreria.Tests.Controls
{
    public class SpinEditValueTests
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        [Fact]
        public void AStep_StopsOnALimit_AndRollsOverFromItOnlyWhenRolloverIsOn()
        {
            // Arguments are value, step, minimum, maximum and rollover: 1 + 3 = 4 lies inside
            // 1..10.
            Assert.Equal(4m, SpinEditValue.Step(1m, 3m, 1m, 10m, false));
            // 9 + 3 = 12 passes the maximum and stops at 10 even with rollover on; only a step
            // from the limit itself rolls over.
            Assert.Equal(10m, SpinEditValue.Step(9m, 3m, 1m, 10m, true));
            Assert.Equal(1m, SpinEditValue.Step(10m, 3m, 1m, 10m, true));
            Assert.Equal(10m, SpinEditValue.Step(10m, 3m, 1m, 10m, false));
            // 2 - 3 = -1 stops at the minimum of 1, and a step down from 1 rolls to 10.
            Assert.Equal(1m, SpinEditValue.Step(2m, -3m, 1m, 10m, true));
            Assert.Equal(10m, SpinEditValue.Step(1m, -3m, 1m, 10m, true));
            // An edit that no one bounded steps at the end of decimal's range without overflowing.
            Assert.Equal(decimal.MaxValue, SpinEditValue.Step(decimal.MaxValue, 1m, decimal.MinValue, decimal.MaxValue, false));
        }

        [Fact]
        public void TypedText_IsRoundedToThePrecision_KeptWithinTheLimits_AndRefusedWhenNoNumber()
        {
            // At precision 0 the midpoint rounds away from zero: 2.5 becomes 3, not 2.
            Assert.True(SpinEditValue.TryParse("2.5", 0, false, 1m, 50m, Invariant, out var rounded));
            Assert.Equal(3m, rounded);
            Assert.True(SpinEditValue.TryParse("75", 0, false, 1m, 50m, Invariant, out var high));
            Assert.Equal(50m, high);
            // In scientific form the value is not cut to two decimals: 0.0012345 stays whole.
            Assert.True(SpinEditValue.TryParse("1.2345E-3", 2, true, 0m, 1m, Invariant, out var scientific));
            Assert.Equal(0.0012345m, scientific);
            Assert.False(SpinEditValue.TryParse("abc", 0, false, 1m, 50m, Invariant, out _));
        }

        [Fact]
        public void AValue_IsShownWithThePrecisionsDecimals_OrAsItIsWithoutOne()
        {
            // 0.0005 at three decimals is shown as 0.001, again rounding the midpoint up.
            Assert.Equal("0.001", SpinEditValue.Format(0.0005m, 3, false, Invariant));
            // A precision of -1 means none: the stored trailing zero of 2.50 is dropped.
            Assert.Equal("2.5", SpinEditValue.Format(2.50m, -1, false, Invariant));
            Assert.Equal("1.235E+003", SpinEditValue.Format(1234.5m, 3, true, Invariant));
        }
    }
}
